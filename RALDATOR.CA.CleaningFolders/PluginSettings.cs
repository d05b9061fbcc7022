/*
 * Settings object filled from PluginSettings.xml by XmlSerializer, which needs the public
 * parameterless constructor. The cleanup reads only CacheFolderPath.
 */
using System;

namespace RALDATOR.CA.CleaningFolders
{
    [Serializable]
    public class PluginSettings
    {
        public PluginSettings() { }

        public string LocalStoragePath { get; set; }
        public WorkMode Mode { get; set; }
        public string CacheFolderPath { get; set; }
        public string WebApiValvaniaMasterKey { get; set; }
        public string OrgName { get; set; }
        public string OrgContactPerson { get; set; }
        public string OrgContactTel { get; set; }
        public string OrgContactMail { get; set; }
    }
}
