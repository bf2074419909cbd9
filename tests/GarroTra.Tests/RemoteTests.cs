using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CalraRio.Core.Remote;
using GarroTra.Core;
using GarroTra.Core.Remote;
using GarroTra.Core.RemoteControl;
using GarroTra.Core.RemoteControl.Adb;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarroTra.Tests
{
    public class RemoteTests
    {
        public RemoteTests()
        {
            Started.Ensure();
        }

        [Fact]
        public void AdbCommandsSetUpTheEmulatedPhoneReachItsShellAndReportItsEnd()
        {
            // Commands for each serial land in a log named after it in the adb folder.
            var shellLog = Path.Combine(PlaceAdb(), "emulator-5554.log");

            var output = new StringWriter();
            var console = Console.Out;
            // Synchronized because console output may come from threads other than the test's.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Program.Execute("adb emulator-5554");
                Assert.Contains("adb setup: OK", output.ToString());

                Program.Execute("adb-exec input tap 10 20");
                // The command must reach the emulated phone's shell and appear in its log.
                Assert.True(WaitFor(() => File.Exists(shellLog) && Started.ReadShared(shellLog).Contains("received: input tap 10 20")));

                Program.Execute("adb-exec exit");
                // Exiting the shell must be reported on the console.
                Assert.True(WaitFor(() => output.ToString().Contains("adb shell is dead")));

                // An unknown serial fails setup with NoUSBDevice.
                Program.Execute("adb no-such-serial");
                Assert.Contains("adb setup: NoUSBDevice", output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void PhoneFoundOnlyOverWiFiKeepsItsConnectionThroughSetup()
        {
            var shellLog = Path.Combine(PlaceAdb(), "127.0.0.1:5555.log");
            var remote = new RemoteControlManager(null, "127.0.0.1");
            remote.Init();
            // Given only a host, Init must pick the WiFi way, and Setup must succeed on it.
            Assert.Equal(ConnectionWay.WiFi, remote.ConnectionWay);
            Assert.Equal(SetupErrorTypes.OK, remote.Setup());

            remote.Exec("input tap 30 40");
            Assert.True(WaitFor(() => File.Exists(shellLog) && Started.ReadShared(shellLog).Contains("received: input tap 30 40")));
            // The shell is ended so it does not outlive the test.
            remote.Exec("exit");
        }

        [Fact]
        public void PortReversalReportsAnUnknownSerialAsAFailure()
        {
            PlaceAdb();
            Assert.False(new AdbServer().SetReversePort("no-such-phone", 8888));
            Assert.True(new AdbServer().SetReversePort("emulator-5554", 8888));
        }

        [Fact]
        public void StartQueuesASignedStartupMessageAndPostsAnEarlierQueueWithoutStopping()
        {
            var file = UserDataCollection.Instance.UserDataFileName;
            // The queued file is a JSON list holding exactly one startup message.
            var messages = JsonConvert.DeserializeObject<List<Message>>(Started.ReadShared(file));
            var startup = messages.Single(m => m.Type == (int)UserDataType.AppSatrtup);
            // The signature is the MD5, in upper-case hex, of device id, the fixed string shown,
            // type, platform and client time joined with "==".
            var signed = string.Join("==", startup.DeviceId, "YOUR-TELEMETRY-SIGNING-KEY", startup.Type, startup.Platform, startup.ClientDateMS);
            var md5 = string.Concat(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(signed)).Select(b => b.ToString("X2")));
            Assert.Equal(md5, startup.MD5);
            Assert.Equal(UserDataCollection.Instance.CurrentSessionId, startup.SessionId);
            // Content is JSON carrying the same session id and the app version.
            Assert.Equal(startup.SessionId, (string)JObject.Parse(startup.Content)["session_id"]);
            Assert.Equal(ConstantValues.AppVersion, (string)JObject.Parse(startup.Content)["app_version"]);

            var traced = new StringWriter();
            // Trace output is captured to see the queue being posted.
            var listener = new TextWriterTraceListener(TextWriter.Synchronized(traced));
            Trace.Listeners.Add(listener);
            try
            {
                // Checking local data deletes the file at once and posts the queued messages,
                // confirmed from the trace.
                UserDataCollection.Instance.CheckLocalUserData();
                Assert.False(File.Exists(file));
                Assert.True(WaitFor(() => traced.ToString().Contains("<SendMessage>")));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // A new startup message rewrites the file with just that one entry.
            UserDataCollection.Instance.SendUserData(UserDataType.AppSatrtup);
            Assert.Single(JsonConvert.DeserializeObject<List<Message>>(Started.ReadShared(file)));
        }

        [Fact]
        public void TrackedEventBecomesAHitThatFailsQuietlyOffline()
        {
            // A random label makes this hit findable among hits other tests logged.
            var label = Guid.NewGuid().ToString("N");
            AnalyticsHelper.TrackEvent(AnalyticsHelper.Categories.FileTransfer, AnalyticsHelper.Action.Receive, label, "3");

            string hit = null;
            Assert.True(WaitFor(() => (hit = Started.ReadShared(Path.Combine(ConstantValues.AppDataLog, "Main.log"))
                .Split('\n').FirstOrDefault(l => l.Contains("|W|Tracker|Hit ") && l.Contains("el=" + label))) != null));
            // The query after "Hit " up to the first space is split on '&', each field at its
            // first '=', so values may contain '='.
            var fields = hit.Substring(hit.IndexOf("Hit ") + 4).Split(' ')[0].Split('&').ToDictionary(f => f.Split('=')[0], f => f.Substring(f.IndexOf('=') + 1));
            Assert.Equal("event", fields["t"]);
            Assert.Equal(ConstantValues.TrackID, fields["tid"]);
            Assert.Equal(ConfigManager.Instance.SelfClientInfo.unique_id, fields["cid"]);
            Assert.Equal("FileTransfer", fields["ec"]);
            Assert.Equal("Receive", fields["ea"]);
            Assert.Equal("3", fields["ev"]);
            // Offline, the send fails and the same log line records "failed:".
            Assert.Contains("failed:", hit);
        }

        /// <summary>
        /// Puts the adb stand-in where the program looks for adb; returns that folder.
        /// </summary>
        private static string PlaceAdb()
        {
            var dir = Path.Combine(ConstantValues.AppDataCache, "Adb");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe"), Path.Combine(dir, "adb.exe"), true);
            return dir;
        }

        /// <summary>
        /// Up to a minute: the analytics queue sends one hit each half second, after the hits
        /// that earlier tests queued.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            // 600 tries 100 ms apart, then one last check once the minute is up.
            for (var i = 0; i < 600; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
