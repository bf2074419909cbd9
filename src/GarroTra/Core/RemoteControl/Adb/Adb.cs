/*
 * Serves as the base of the adb wrappers. Its static constructor runs once before the type is
 * first used and copies the adb files embedded in the executing assembly into an Adb folder in the
 * app cache. Every process that BuildProcess describes runs adb.exe from that folder with no
 * window and with all three standard streams redirected. Subclasses share the static log, the
 * 20-second TimeOut and the port constant, and they use QuoteArgument to pass device serials and
 * addresses as single arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GarroTra.Utilities;

namespace GarroTra.Core.RemoteControl.Adb
{
    public class Adb
    {
        public const string Port = "5555";
        protected static Log _log;

        private static readonly string _directory;

        public static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(20);

        static Adb()
        {
            _log = new Log("ADBHelper", true);
            var assembly = Assembly.GetExecutingAssembly();
            _directory = Path.Combine(ConstantValues.AppDataCache, "Adb");

            try
            {
                // An extraction error is swallowed so the type still initialises; later launches
                // then fail at Process.Start if adb.exe is not in the folder.
                AssemblyHelper.ReleaseFiles(assembly, _directory, "CalraRio.Core.adb.");
            }
            catch
            {
            }
        }

        public static string ExecutablePath => _directory + "\\adb.exe";

        protected ProcessStartInfo BuildProcess(string argument)
        {
            _log.I("BuildProcess: " + argument);

            // UseShellExecute must be false for the redirections to work, and the caller has to
            // read the redirected streams.
            return new ProcessStartInfo
            {
                FileName = ExecutablePath,
                Arguments = argument,
                CreateNoWindow = true,
                UseShellExecute = false,

                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
        }

        /// <summary>
        /// 将参数作为单个命令行参数引用
        /// </summary>
        protected static string QuoteArgument(string value)
        {
            // Embedded quotes are dropped and trailing backslashes trimmed, because a backslash
            // right before the closing quote would escape it. For example ab"c\ becomes "abc", and
            // null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// 先杀掉所有Adb，因为可以是任意命令创建的进程
        /// 如，被直接操作ADB端口
        /// 如，上次被强制退出的残留ADB
        /// </summary>
        public void KillAdb()
        {
            try
            {
                var processes = Process.GetProcessesByName("adb");
                if (processes != null)
                {
                    // The first Kill that throws ends the loop, which leaves the later adb
                    // processes running, and the error is only logged.
                    processes.ToList().ForEach(p => p.Kill());
                }
            }
            catch (Exception ex)
            {
                _log.E($"KillAdb|{ex}");
            }
        }
    }
}
