/*
 * Installer custom actions that add a plugin's Application entry to per-user kit configuration XML
 * files and take it out again. Each action walks the fixed version list, builds the settings path
 * for each version, skips any version whose file is absent, and edits the rest in place. Adding
 * first strips every line that mentions the plugin id as plain text, then reparses the file as XML
 * and appends one fresh entry, so running install twice leaves a single copy. Any exception is
 * written to the installer session log and reported as a failed action.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace RALDATOR.KompasInstall
{
    public class CustomActions
    {
        private const string PLUGIN_STR = "<Application libType=\"lbt_ocx\" ocxClassId=\"VALVANIA Switchgear\" id=\"VALVANIA Switchgear\" libName=\"VELVELIO НКУ\" displayName=\"VELVELIO НКУ\" autostart=\"true\"/>";
        /// <summary>
        /// Versions to probe; each number becomes a folder name in the settings path, so 19 gives a
        /// path ending in the folder named 19 and then the config file name.
        /// </summary>
        static int[] _kompasVersions = new int[] { 18, 19 };

        [CustomAction]
        public static ActionResult AddPluginToKitFiles(Session session)
        {
            session.Log("Begin AddPluginToKitFiles");

            // An exception in a later version stops the loop, and files already edited for earlier
            // versions keep their changes.
            try
            {
                AddKompasPlugin();
            }
            catch (Exception e)
            {
                session.Log(e.Message);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult RemovePluginFromKitFiles(Session session)
        {
            session.Log("Begin RemovePluginFromKitFiles");
            try
            {
                DelKompasPlugin();
            }
            catch (Exception e)
            {
                session.Log(e.Message);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        public static void AddKompasPlugin()
        {
            foreach (int kompasVersion in _kompasVersions)
            {
                string kitCfgPath = GetUserKompasKit(kompasVersion);

                // A missing file means that version keeps no user settings here; it is skipped, so
                // finding no version at all still returns Success.
                if (!File.Exists(kitCfgPath)) continue;

                AddPluginToUserKit(kitCfgPath);
            }
        }

        public static void DelKompasPlugin()
        {
            foreach (int kompasVersion in _kompasVersions)
            {
                string kitCfgPath = GetUserKompasKit(kompasVersion);

                if (!File.Exists(kitCfgPath)) continue;

                RemovePluginFromUserKit(kitCfgPath);
            }
        }

        private static void AddPluginToUserKit(string filePath)
        {
            // Removal matches per line by substring, so any line holding the id text is dropped
            // whole before the XML is parsed.
            RemovePluginFromUserKit(filePath);

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(File.ReadAllText(filePath));

            // Only direct element children of the root are searched; with no Groups element the
            // file keeps the removal pass's changes and gets no new entry.
            var xGroups = xDoc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.Name == "Groups");
            if (xGroups == null) return;

            // The entry goes into the first group that already holds an Application element, else
            // into the first group; comments and text under Groups are passed over.
            var xAppGroup = xGroups.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.ChildNodes.OfType<XmlElement>().Any(c => c.Name == "Application"))
                ?? xGroups.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (xAppGroup == null) return;

            XmlDocumentFragment xPlugin = xDoc.CreateDocumentFragment();
            // Assigning InnerXml parses the constant in this document's context; on AppendChild
            // the fragment's nodes move into the group.
            xPlugin.InnerXml = PLUGIN_STR;
            xAppGroup.AppendChild(xPlugin);

            // Save rewrites the whole file with XmlDocument's own formatting, so the original
            // layout and whitespace may change.
            xDoc.Save(filePath);
        }

        private static void RemovePluginFromUserKit(string filePath)
        {
            var fileLines = File.ReadAllLines(filePath);

            List<string> newLines = new List<string>();

            foreach (var line in fileLines)
            {
                // The test is case-sensitive and matches the id anywhere on the line, in
                // attributes or in comments.
                if (line.Contains("VALVANIA Switchgear")) continue;

                newLines.Add(line);
            }

            File.WriteAllLines(filePath, newLines.ToArray());
        }

        private static void RemovePluginFromCommonKit(string filePath)
        {
            var fileLines = File.ReadAllLines(filePath);

            List<string> newLines = new List<string>();

            foreach (var line in fileLines)
            {
                if (line.Contains("VALVANIA Switchgear")) continue;

                newLines.Add(line);
            }

            File.WriteAllLines(filePath, newLines.ToArray());
        }

        private static void AddPluginToCommonKit(string filePath)
        {
            RemovePluginFromCommonKit(filePath);

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(File.ReadAllText(filePath));

            var xGroups = xDoc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.Name == "Groups");
            if (xGroups == null) return;

            // Unlike the per-user version, there is no fallback to the first group, so a file with
            // no Application entries gets nothing added.
            var xAppGroup = xGroups.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.ChildNodes.OfType<XmlElement>().Any(c => c.Name == "Application"));
            if (xAppGroup == null) return;

            XmlDocumentFragment xPlugin = xDoc.CreateDocumentFragment();
            xPlugin.InnerXml = PLUGIN_STR;
            xAppGroup.AppendChild(xPlugin);

            xDoc.Save(filePath);
        }

        private static string GetUserKompasKit(int version)
        {
            // ApplicationData is the roaming per-user folder, while the common variant below uses
            // the machine-wide CommonApplicationData.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(appData, "ASCON", "KOMPAS-3D", version.ToString(), "KOMPAS.kit.config");
        }

        private static string GetCommonKompasKit(int version)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(appData, "ASCON", "KOMPAS-3D", version.ToString(), "base.kit.config");
        }
    }
}
