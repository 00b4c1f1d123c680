using System;
using System.IO;
using Xunit;

// The plug-in's settings and login store are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Podcaster.Tests
{
    /// <summary>
    /// Called first by every test that may load the plug-in's settings, since they are located
    /// once. Points HOME (and XDG_DATA_HOME, which Mono reads for settings) at a temporary folder, so
    /// the plug-in's settings are saved there.
    /// </summary>
    internal static class TestHome
    {
        public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "podcaster-tests-" + Guid.NewGuid().ToString("N"));

        public static void Use()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);
        }
    }
}
