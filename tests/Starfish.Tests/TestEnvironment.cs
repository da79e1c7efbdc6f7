/*
 * Test collections run one at a time because UseStubs changes the process-wide PATH and stub state
 * variable, which parallel tests would share.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Starfish.Tests
{
    /// <summary>
    /// Puts the repository's stubs/bin (sc, netsh) on PATH and gives the stand-ins a fresh state folder.
    /// </summary>
    public static class TestEnvironment
    {
        public static string UseStubs()
        {
            var dir = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
            // Walks up from the test assembly's folder until an ancestor holds stubs/bin; if none
            // does, GetDirectoryName reaches null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "bin")))
            {
                dir = Path.GetDirectoryName(dir);
            }

            var bin = Path.Combine(dir, "stubs", "bin");
            var path = Environment.GetEnvironmentVariable("PATH");
            // Keeps repeated calls from prepending the same folder again.
            if (!path.StartsWith(bin))
            {
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            }

            // Only names the folder, without creating it; a fresh GUID per call keeps each test's
            // stub state apart.
            var state = Path.Combine(Path.GetTempPath(), "starfish-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("STARFISH_STUBS_STATE", state);
            return state;
        }

        public static string TempFile(string extension)
        {
            // Returns an unused path; the file is not created.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }
    }
}
