/*
 * Checks the actions that register and unregister the plugin in each per-version kit config under
 * ApplicationData. Tests write config files by version, call the actions with an empty session and
 * reload the XML to count the entries that match Entry. Adding must put exactly one entry into the
 * first group that already holds an application, even when run twice, and must skip versions that
 * have no file. Removing must leave the other elements alone, and unparseable XML must yield
 * Failure with the parser's message in the log.
 */
using Microsoft.Deployment.WindowsInstaller;
using RALDATOR.KompasInstall;
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace RALDATOR.Tests
{
    public class KompasInstallTests : AppDataFolder
    {
        /// <summary>
        /// Two groups: Apps already holds an application and More is empty, so Apps is where the
        /// entry is expected.
        /// </summary>
        const string Config = "<Config>\n  <Groups>\n    <Group name=\"Apps\">\n      <Application id=\"Other\" />\n    </Group>\n    <Group name=\"More\" />\n  </Groups>\n</Config>\n";
        const string Entry = "//Application[@id='VALVANIA Switchgear']";

        /// <summary>
        /// Version 18 maps to a folder named 18, so each version has its own config file.
        /// </summary>
        string Kit(int version) => Path.Combine(AppData, "ASCON", "KOMPAS-3D", version.ToString(), "KOMPAS.kit.config");

        void WriteKit(int version, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Kit(version)));
            File.WriteAllText(Kit(version), text);
        }

        XmlDocument LoadKit(int version)
        {
            var doc = new XmlDocument();
            doc.Load(Kit(version));
            return doc;
        }

        [Fact]
        public void AddPutsOneEntryIntoTheFirstGroupOfEachVersionAlsoWhenRepeated()
        {
            WriteKit(18, Config);
            WriteKit(19, Config);
            Assert.Equal(ActionResult.Success, CustomActions.AddPluginToKitFiles(new Session()));
            Assert.Equal(ActionResult.Success, CustomActions.AddPluginToKitFiles(new Session()));
            foreach (int version in new[] { 18, 19 })
            {
                XmlNodeList entries = LoadKit(version).SelectNodes(Entry);
                Assert.Single(entries);
                Assert.Equal("Apps", ((XmlElement)entries[0].ParentNode).GetAttribute("name"));
            }
        }

        [Fact]
        public void AddPassesOverCommentsAndGroupsWithoutApplications()
        {
            // A comment comes first and the first group, Tools, is empty, so the entry must land
            // in Apps, the second group.
            WriteKit(18, "<Config>\n  <Groups>\n    <!-- groups -->\n    <Group name=\"Tools\" />\n    <Group name=\"Apps\">\n      <Application id=\"Other\" />\n    </Group>\n  </Groups>\n</Config>\n");
            Assert.Equal(ActionResult.Success, CustomActions.AddPluginToKitFiles(new Session()));
            Assert.Single(LoadKit(18).SelectNodes("//Group[@name='Apps']" + Entry));
        }

        [Fact]
        public void AddSkipsVersionWithoutConfig()
        {
            WriteKit(19, Config);
            Assert.Equal(ActionResult.Success, CustomActions.AddPluginToKitFiles(new Session()));
            // The action must not create a config for a version that lacks one.
            Assert.False(File.Exists(Kit(18)));
            Assert.Single(LoadKit(19).SelectNodes(Entry));
        }

        [Fact]
        public void RemoveTakesTheEntryOutAndKeepsTheRest()
        {
            WriteKit(18, Config);
            CustomActions.AddPluginToKitFiles(new Session());
            Assert.Equal(ActionResult.Success, CustomActions.RemovePluginFromKitFiles(new Session()));
            XmlDocument doc = LoadKit(18);
            Assert.Empty(doc.SelectNodes(Entry));
            Assert.Single(doc.SelectNodes("//Group[@name='Apps']/Application[@id='Other']"));
            Assert.Single(doc.SelectNodes("//Group[@name='More']"));
        }

        [Fact]
        public void AddFailsAndLogsWhenConfigIsNotXml()
        {
            WriteKit(18, "not xml");
            // Session.Log writes to standard output, so output is redirected to catch the log and
            // restored in finally for the tests that follow.
            TextWriter stdout = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Assert.Equal(ActionResult.Failure, CustomActions.AddPluginToKitFiles(new Session()));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Data at the root level is invalid", log.ToString());
        }
    }
}
