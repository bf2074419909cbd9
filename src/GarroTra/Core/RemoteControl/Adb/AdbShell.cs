/*
 * Works with one device, named by serial number or by IP address. TryCreateShell starts a
 * long-lived adb shell process, ShellExecute writes command lines into its standard input, and
 * ShellDeadCallback is invoked when that process exits. TryGetPackages and TryStartMirror instead
 * run one-shot shell commands against the serial number and parse their output. RestartShell kills
 * every adb process before making a new shell, so the old shell's exit also reaches the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using GarroTra.Core.LocalServer;

namespace GarroTra.Core.RemoteControl.Adb
{
    public class AdbShell : Adb
    {
        public const string Command_Input = " -s {0} shell input text {1}";
        public const string Command_ListPackage = "pm list packages";
        private const string Package_Prefix = "package:";

        internal string DeviceSerialNumber { get; private set; }
        public string DeviceIP { get; private set; }

        /// <summary>
        /// Built once per instance at construction, so the user name (Base64), server port and
        /// versions sent as string extras are those current at that moment. A later change of
        /// ServerManager.RunningPort is not seen by this instance.
        /// </summary>
        readonly string Command_StartActivity = $"am start -n com.ellemex.garrotra.mirror/com.ellemex.garrotra.mirror.activity.MainActivity --es \"PCName\" \"{Utilities.StringHelper.ToBase64(Environment.UserName)}\" --es \"Port\" \"{ServerManager.RunningPort}\" --es \"Version\" \"{ConstantValues.AppVersion}\" --es \"RequireAndroidVersion\" \"{ConstantValues.MinAppVersion.ToString()}\""; 

        readonly object _lock = new object();
        private Process _shellProcess;

        public AdbShell(string deviceSerialNumber, string devcieIP)
        {
            if(string.IsNullOrEmpty(deviceSerialNumber) && string.IsNullOrEmpty(devcieIP))
            {
                // Only the case where both values are missing is rejected; one of them is enough,
                // and TryCreateShell prefers the serial.
                throw new ArgumentNullException(nameof(devcieIP));
            }    

            DeviceSerialNumber = deviceSerialNumber;
            DeviceIP = devcieIP;
        }

        /// <summary>
        /// A null device gives a null serial and an empty IP, so the other constructor throws
        /// ArgumentNullException.
        /// </summary>
        public AdbShell(ADBDeviceInfo ADBdevice) : this(ADBdevice?.SerialNumber, string.Empty)
        {
        }

        public bool TryGetPackages(out List<string> packages)
        {
            try
            {
                // Only the serial number is used here, and ReadToEnd waits with no timeout until
                // adb closes its output.
                string content = Process.Start(BuildProcess("-s " + QuoteArgument(DeviceSerialNumber) + " shell pm list packages")).StandardOutput.ReadToEnd();
                var lines = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                // Every line loses its first eight characters, the length of package:, so
                // package:com.android.settings becomes com.android.settings. A line shorter than
                // that throws and is reported as false with an empty list.
                packages = lines
                    .Select(i => i.Substring(Package_Prefix.Length))
                    .ToList();

                return true;
            }
            catch (Exception)
            {
                packages = new List<string>();
                return false;
            }
        }

        public bool TryStartMirror()
        {
            bool Run(string args)
            {
                string retVal = Process.Start(BuildProcess($"-s {QuoteArgument(DeviceSerialNumber)} shell {args}")).StandardOutput.ReadToEnd();

                // The alternation sits at the top level, so the start counts as successful if the
                // output contains Starting anywhere or a Broadcasting: Intent {...} text.
                const string rPattern = @"Starting|Broadcasting: Intent \{.+?\}";
                return Regex.IsMatch(retVal, rPattern);
            }

            try
            {
                return Run(Command_StartActivity);
            }
            catch (Exception)
            {
                // A failure to start the process is reported as false rather than thrown.
                return false;
            }
        }

        internal bool ShellExecute(string arguments)
        {
            // The lock keeps lines from concurrent callers from interleaving on the shell's
            // standard input.
            lock (_lock)
            {
                _log.I("ShellExecute|" + arguments);

                // Both cases give false without writing anything: no shell yet (null) or a shell
                // that has ended.
                if (_shellProcess?.HasExited ?? true)
                {
                    return false;
                }

                // True only means the line was written; the device shell runs each line as a
                // separate command, and its output is not read here.
                _shellProcess.StandardInput.WriteLine(arguments);
                return true;
            }
        }

        internal bool TryCreateShell()
        {
            bool ret = false;
            try
            {
                var destination = string.IsNullOrEmpty(DeviceSerialNumber) ? DeviceIP + ":" + Port : DeviceSerialNumber;
                // If Process.Start throws, ret stays false and the field keeps whatever process it
                // held before.
                _shellProcess = Process.Start(BuildProcess("-s " + QuoteArgument(destination) + " shell"));
                _shellProcess.Exited += _shellProcess_Exited;
                _shellProcess.EnableRaisingEvents = true;

                ret = true;
            }
            catch (Exception)
            {

            }

            return ret;
        }

        public Action ShellDeadCallback { get; internal set; }

        private void _shellProcess_Exited(object sender, EventArgs e)
        {
            // Process raises Exited on a pool thread unless a synchronizing object is set, so the
            // callback cannot assume the UI thread.
            ShellDeadCallback?.Invoke();
        }

        internal bool RestartShell()
        {
            // KillAdb ends every adb process, including the current shell, before a new shell is
            // started.
            KillAdb();
            return TryCreateShell();
        }
    }
}
