using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quarivan.Tests
{
    /// <summary>
    /// Points the app's data folder (QUARIVAN_DATA) at a new empty temporary folder.
    /// </summary>
    public static class TestData
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "quarivan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("QUARIVAN_DATA", folder);
            return folder;
        }
    }
}
