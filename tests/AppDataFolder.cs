using System;
using System.IO;
using Xunit;

// Every test points XDG_CONFIG_HOME, the process-wide ApplicationData under Mono, at a folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALDATOR.Tests
{
    /// <summary>
    /// Gives each test an empty ApplicationData folder of its own and removes it afterwards.
    /// </summary>
    public abstract class AppDataFolder : IDisposable
    {
        protected readonly string AppData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected AppDataFolder()
        {
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        public void Dispose()
        {
            Directory.Delete(AppData, true);
        }
    }
}
