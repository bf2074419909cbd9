using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroTra.Tests
{
    /// <summary>
    /// Starts the program once for all tests, with its AppData in a new temporary folder; the
    /// pairing questions are answered with Answer, as a user would type it.
    /// </summary>
    public static class Started
    {
        public static string Answer = "y";

        static Started()
        {
            Environment.SetEnvironmentVariable("appdata", Path.Combine(Path.GetTempPath(), "garrotra-tests-" + Guid.NewGuid().ToString("N")));
            Program.Ask = question => Answer;
            Program.Start();
        }

        public static void Ensure()
        {
        }

        /// <summary>
        /// Reads a file that the program may still hold open.
        /// </summary>
        public static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
