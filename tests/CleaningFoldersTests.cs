/*
 * Checks the cleanup custom action for Cad "Kad" against a fresh ApplicationData folder. Each test
 * writes that Cad's PluginSettings.xml and a cache folder, runs CustomAction1 while a timer
 * answers any prompt it shows, then checks which folders remain. Prepare must run before Run,
 * because the action reads the settings file and cache that Prepare lays out. Yes is expected to
 * remove the cache and every emptied settings folder, and No only the Cad's own settings. A
 * non-numeric language or malformed settings must bring no prompt at all.
 */
using Microsoft.Deployment.WindowsInstaller;
using RALDATOR.CA.CleaningFolders;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RALDATOR.Tests
{
    public class CleaningFoldersTests : AppDataFolder
    {
        string Cache => Path.Combine(AppData, "cache", "Kad");
        string CachedFile => Path.Combine(Cache, "model.bin");
        /// <summary>
        /// The settings name the parent cache folder, and the tests expect its Kad subfolder to be
        /// removed.
        /// </summary>
        string Settings => "<PluginSettings><CacheFolderPath>" + Path.Combine(AppData, "cache") + "</CacheFolderPath></PluginSettings>";

        string SettingsFolder(string cad) => Path.Combine(AppData, "VALVANIA", "VALVANIA Switchgear", cad);

        /// <summary>
        /// Lays out the settings of Cad "Kad" and its cache folder, which holds a read-only file.
        /// </summary>
        void Prepare(string settingsXml)
        {
            Directory.CreateDirectory(SettingsFolder("Kad"));
            File.WriteAllText(Path.Combine(SettingsFolder("Kad"), "PluginSettings.xml"), settingsXml);
            Directory.CreateDirectory(Cache);
            File.WriteAllText(CachedFile, "model");
            // The read-only attribute makes the Yes test prove that the cleanup can delete a
            // read-only file.
            File.SetAttributes(CachedFile, FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Runs the cleanup for Cad "Kad", answering every prompt it opens; returns the number of
        /// answers given.
        /// </summary>
        int Run(string language, DialogResult answer)
        {
            int answers = 0;
            // A Windows Forms timer ticks only through a running message loop, which the modal
            // prompt provides while the action waits on it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Copies the open forms first so the loop does not walk the live collection
                    // while the answered prompt closes.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        answers++;
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                var session = new Session();
                session["ProductLanguage"] = language;
                session["Cad"] = "Kad";
                session["ProductName"] = "VELVELIO Switchgear";
                Assert.Equal(ActionResult.Success, CustomActions.CustomAction1(session));
            }
            return answers;
        }

        [Fact]
        public void YesDeletesTheCacheAndTheEmptiedSettingsFolders()
        {
            Prepare(Settings);
            Assert.NotEqual(0, Run("1033", DialogResult.Yes));
            Assert.False(Directory.Exists(Cache));
            Assert.False(Directory.Exists(Path.Combine(AppData, "VALVANIA")));
        }

        [Fact]
        public void NoKeepsTheCacheAndOtherCadSettings()
        {
            Prepare(Settings);
            Directory.CreateDirectory(SettingsFolder("Other"));
            Assert.NotEqual(0, Run("1049", DialogResult.No));
            Assert.True(File.Exists(CachedFile));
            Assert.False(Directory.Exists(SettingsFolder("Kad")));
            Assert.True(Directory.Exists(SettingsFolder("Other")));
        }

        [Theory]
        [InlineData("en-US", true)]
        [InlineData("1033", false)]
        public void NoPromptWithoutNumericLanguageOrReadableSettings(string language, bool readableSettings)
        {
            Prepare(readableSettings ? Settings : "<PluginSettings>");
            Assert.Equal(0, Run(language, DialogResult.Yes));
            Assert.True(File.Exists(CachedFile));
            // Even without a prompt, the emptied settings folders are expected to go.
            Assert.False(Directory.Exists(Path.Combine(AppData, "VALVANIA")));
        }
    }
}
