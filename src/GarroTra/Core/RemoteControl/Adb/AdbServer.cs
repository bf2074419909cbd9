/*
 * Runs one-shot adb commands. Each public call formats a command and hands it to
 * TryExecuteInlineAsync, which starts adb through BuildProcess, waits for it and reads its output.
 * The call then turns that exit status and text into its result. GetConnectedDevice parses the
 * devices listing into ADBDeviceInfo entries, and ConnectViaIP checks the connect reply for the
 * expected address. Serials and addresses go through QuoteArgument before formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using GarroTra.Utilities;

namespace GarroTra.Core.RemoteControl.Adb
{
    /// <summary>
    /// https://developer.android.com/tools/adb.html
    /// https://developer.android.com/tools/help/adb.html#commandsummary
    /// </summary>
    public class AdbServer : Adb
    {
        /// <summary>
        /// 获取USB[WLAN]设备
        /// 返回模拟器/真实设备，USB模式模拟器序列号与名称相同
        /// </summary>
        public const string Command_GetDevice = "devices";

        /// <summary>
        /// USB设备，使用5555端口通讯
        /// </summary>
        public const string Command_ForwardPort = "tcpip 5555";

        /// <summary>
        /// 关闭Adb服务
        /// </summary>
        public const string Command_KillServer = "kill-server";

        /// <summary>
        /// 连接WLAN设备
        /// </summary>
        public const string Command_Connect = "connect {0}";

        /// <summary>
        /// Format: -s serialNumber reverse 8888 8888
        /// </summary>
        public const string Command_ReversePort = "-s {0} reverse tcp:{1} tcp:{2}";

        /// <summary>
        /// 获取已经连接的设备
        /// </summary>
        public IReadOnlyList<ADBDeviceInfo> GetConnectedDevice()
        {
            string content;
            if (TryExecuteInlineAsync(Command_GetDevice, out content))
            {
                //正确的数据应该是这样的
                //5b3a82a0	device
                //emulator-5554 device
                return content
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => new { line, pair = line.Split(new[] { '\t', }, StringSplitOptions.RemoveEmptyEntries) })
                    .Where(a => a.pair.Length == 2)
                    .Select(a => new ADBDeviceInfo { SerialNumber = a.pair[0], Name = a.pair[1] })
                    .Where(i => i.Name == "device")
                    .ToArray();
            }

            // A failed or timed-out command yields an empty list, so callers see no devices in
            // both cases.
            return new ADBDeviceInfo[] { };
        }

        internal void SetPortForward()
        {
            string result;
            // Asks the USB-attached device to listen for adb on TCP port 5555; the outcome is not
            // passed to the caller.
            TryExecuteInlineAsync(Command_ForwardPort, out result);
        }

        public bool SetReversePort(string serialNumber, int port)
        {
            string result;
            // The same port is used on both sides: serial ABC and port 8888 give -s "ABC" reverse
            // tcp:8888 tcp:8888, so the device's connections to its port 8888 reach port 8888 on
            // this PC.
            return TryExecuteInlineAsync(string.Format(Command_ReversePort, QuoteArgument(serialNumber), port, port), out result);
        }

        internal bool ConnectViaIP(string IPAddress)
        {
            string result;
            return TryExecuteInlineAsync(string.Format(Command_Connect, QuoteArgument(IPAddress)), out result)
                && result.Contains(string.Format("connected to {0}:{1}", IPAddress, Port));
        }

        public void KillServer()
        {
            string resultContent;
            // Stops the adb server; the next adb command starts a new one.
            TryExecuteInlineAsync(Command_KillServer, out resultContent);
        }

        /// <summary>
        /// Runs synchronously despite the name. It waits up to TimeOut (20 s) and returns true only
        /// if adb exited within it and succeeded (exit code 0). The result is always assigned, and
        /// is empty after an exception.
        /// </summary>
        private bool TryExecuteInlineAsync(string argument, out string result)
        {
            var successed = false;
            string output = string.Empty;
            string error = string.Empty;
            try
            {
                _log.I("TryExecuteInlineAsync|Args:" + argument);
                var process = Process.Start(BuildProcess(argument));
                if (process.WaitForExit((int)TimeOut.TotalMilliseconds) && process.ExitCode == 0)
                {
                    successed = true;
                }

                // The streams are read after the wait whether or not it succeeded, so result
                // carries adb's text even on a non-zero exit.
                output = process.StandardOutput.ReadToEnd();
                error = process.StandardError.ReadToEnd();

                _log.I("TryExecuteInlineAsync|Output:" + output);
                _log.I("TryExecuteInlineAsync|Error:" + error);
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
            finally
            {
                result = output;
            }

            return successed;
        }
    }
}
