/*
 * Values for PluginSettings.Mode, which the cleanup code does not read.
 */
using System;

namespace RALDATOR.CA.CleaningFolders
{
    [Serializable]
    public enum WorkMode
    {
        remote = 0,
        local = 1
    }
}
