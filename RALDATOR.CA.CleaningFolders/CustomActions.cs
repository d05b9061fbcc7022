/*
 * Installer custom action that deletes the product's model cache and its per-user settings
 * folders. It reads the settings XML for the current Cad value to find the cache folder. It then
 * asks the user with a Yes/No message box, owned by the installer window that GetWndHandle finds,
 * and deletes that folder if the answer is Yes. Next it removes the Cad subfolder under roaming
 * application data and deletes each parent folder left with no subfolders. Failures in the
 * deletion blocks are logged to the session instead of being returned.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace RALDATOR.CA.CleaningFolders
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult CustomAction1(Session session)
        {
            // Clears only the ReadOnly bit and keeps the file's other attributes, because
            // File.Delete throws on a read-only file.
            void RemoveReadOnlyFlag(string filePath) //Удаление атрибутов файла
            {
                FileAttributes attributes = System.IO.File.GetAttributes(filePath);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
                    System.IO.File.SetAttributes(filePath, attributes);
                }
            }
            FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
            {
                // Example: ReadOnly|Archive with ReadOnly removed gives Archive alone.
                return attributes & ~attributesToRemove;
            }
            session.Log("Begin CustomAction Cleaning folders");
            string appPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VALVANIA");
            //далее необходимо вычистить временную папку в кэше
            session.Log(appPath);
            string language = session["ProductLanguage"];
            string cad = session["Cad"];
            // The path is the switchgear settings folder, then the Cad subfolder, then
            // PluginSettings.xml. A missing or unparsable file yields null, so the cache step is
            // skipped.
            var plSettings = DeSerializeFromFile<PluginSettings>(System.IO.Path.Combine(appPath, @"VALVANIA Switchgear", cad, "PluginSettings.xml"));

            if (plSettings != null)
            {
                string directoryPath = System.IO.Path.Combine(plSettings.CacheFolderPath, cad);
                int iLanguage;
                // If ProductLanguage is not numeric, both the prompt and the cache deletion are
                // skipped, but the settings cleanup below still runs.
                if (int.TryParse(language, out iLanguage))
                {
                    string messg = "Удалить каталог хранения моделей [" + directoryPath + "]?\r\nЕсли используется сетевой каталог, убедитесь что он используется только вами.";
                    string title = @"Удаление каталога";
                    // 1033 switches the texts to English. Any other number keeps the Russian
                    // texts.
                    if (iLanguage == 1033) //English
                    {
                        messg = "Delete the directory for storing models [" + directoryPath + "]?\r\nIf using a network directory, make sure it is only used by you.";
                        title = @"Delete the directory";
                    }
                    // The installer window is the owner so the dialog stays in front of it rather
                    // than behind it; with no installer window found, the dialog has no owner.
                    IntPtr hwnd = GetWndHandle(session);
                    DialogResult dr = MessageBox.Show(hwnd == IntPtr.Zero ? null : new WindowWrapper(hwnd), messg, title , MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dr == DialogResult.Yes)
                    {
                        if (Directory.Exists(directoryPath))
                        {
                            try
                            {
                                // Top-level files lose their read-only flag and are deleted one by
                                // one. The recursive Directory.Delete then removes the subfolders
                                // and the folder itself.
                                string[] filePaths = Directory.GetFiles(directoryPath); //Удаление файлов
                                foreach (string s in filePaths)
                                {
                                    RemoveReadOnlyFlag(s);
                                    System.IO.File.Delete(s);
                                }
                                Directory.Delete(directoryPath, true);
                            }
                            catch (Exception ex)
                            {
                                // Any failure stops the rest of the cache deletion and is shown to
                                // the user, but the settings cleanup still continues.
                                session.Log(ex.Message);
                                string titlemsg = iLanguage == 1033 ? "Error": "Ошибка";
                                MessageBox.Show(ex.Message, titlemsg, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            }
                        }
                    }
                }
            }

            // Runs whatever the user answered, and also when no settings file was found.
            if (Directory.Exists(appPath))
            {
                string[] dirs = Directory.GetDirectories(appPath);
                foreach (var item in dirs)
                {
                    System.Console.WriteLine(item);
                    // The match is a case-insensitive suffix test, so each subfolder whose name
                    // ends with the settings folder name is handled.
                    if (item.EndsWith("VALVANIA Switchgear", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string cadPath = System.IO.Path.Combine(item, cad);
                            if (Directory.Exists(cadPath))
                            {
                                // This removes the PluginSettings.xml read earlier, so the
                                // settings must be read before this point.
                                Directory.Delete(cadPath, true); //удаление дирректории с продуктом
                            }
                            // Only subfolders are counted, so the parent stays while other Cad
                            // folders remain. The non-recursive delete throws if files remain, and
                            // that error is logged.
                            if (Directory.GetDirectories(item).Count() == 0) //если дирректория с продутом пуста, то удаляем её
                            {
                                Directory.Delete(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            session.Log(ex.Message);
                        }
                    }
                }
                //финальная дирректория с конфигами
                if (Directory.GetDirectories(appPath).Count() == 0) //если дирректория с продутом пуста, то удаляем её
                {
                    // The root is removed only when it has no subfolders left. A non-recursive
                    // delete fails if loose files remain, and that failure is caught and logged.
                    try
                    {
                        Directory.Delete(appPath);
                    }
                    catch (Exception ex)
                    {
                        session.Log(ex.Message);
                    }
                }
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Returns the main window of the first msiexec process whose title contains the trimmed
        /// ProductName, or IntPtr.Zero if none matches. An empty ProductName matches the first
        /// process.
        /// </summary>
        static IntPtr GetWndHandle(Session session)
        {
            string appName = session["ProductName"].Trim();
            IntPtr window = IntPtr.Zero;
            Process[] prs = Process.GetProcessesByName("msiexec");
            if (prs != null && prs.Length > 0)
            {
                foreach (Process pr in prs)
                {
                    if (pr.MainWindowTitle.Contains(appName))
                    {
                        window = pr.MainWindowHandle;
                        break;
                    }
                }
            }
            return window;
        }

        /// <summary>
        /// Loads the file into an XmlDocument with no resolver, so external references are not
        /// fetched. It then feeds OuterXml to XmlSerializer. An empty name or any exception gives
        /// default(T), which is null for classes.
        /// </summary>
        static public T DeSerializeFromFile<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { return default(T); }
            T objectOut = default(T);
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(fileName);
                using (StringReader read = new StringReader(xmlDocument.OuterXml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    using (XmlReader reader = new XmlTextReader(read) { XmlResolver = null })
                    {
                        objectOut = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }
                    read.Close();
                }
            }
            catch
            {
            }
            return objectOut;
        }
    }
}
