using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>
    /// The TV stand-in (stubs/TvStandIn) as a process named name, on a port the system chooses.
    /// </summary>
    internal sealed class TvProcess : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public TvProcess(string name, params string[] options)
        {
            Folder = Path.Combine(Path.GetTempPath(), "tv-" + Guid.NewGuid().ToString("N"));
            var exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TvProcess).Assembly.CodeBase).LocalPath), "TvStandIn.exe");
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" tv \"{1}\" 0 \"{2}\" {3}", exe, name, Folder, string.Join(" ", options)))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            _process.OutputDataReceived += (s, e) =>
            {
                lock (_lines)
                {
                    _lines.Add(e.Data);
                }
            };
            _process.BeginOutputReadLine();
            Port = int.Parse(WaitFor("TV \"" + name + "\" on ", 1)[0].Split(':').Last());
        }

        public string Folder { get; }

        public int Port { get; }

        public List<string> WaitFor(string prefix, int count)
        {
            var end = DateTime.Now + Timeout;
            while (true)
            {
                lock (_lines)
                {
                    var found = _lines.Where(l => l != null && l.StartsWith(prefix)).ToList();
                    if (found.Count >= count)
                    {
                        return found;
                    }
                    Assert.True(DateTime.Now < end, "the TV did not print " + prefix + ": " + string.Join(" | ", _lines));
                }
                Thread.Sleep(50);
            }
        }

        public string[] Frames()
        {
            return Directory.GetFiles(Folder, "*.jpg").OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Waits for frame number n (from 1) and the one after it, and decodes frame n.
        /// </summary>
        public Image Frame(int n)
        {
            var end = DateTime.Now + Timeout;
            while (Frames().Length <= n)
            {
                Assert.True(DateTime.Now < end, "only " + Frames().Length + " frames");
                Thread.Sleep(50);
            }
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(Frames()[n - 1])));
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
