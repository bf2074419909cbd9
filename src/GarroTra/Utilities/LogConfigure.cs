/*
 * Holds process-wide logging settings that Init fills in and the read-only properties expose. Init
 * stores the level, turns on Trace auto-flush and then, by output type, clears the Trace
 * listeners, leaves them alone, or enables file output and prepares a folder. LogFolder stays null
 * until a file-output Init validates and creates its folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace GarroTra.Utilities
{
    public static class LogConfigure
    {
        private static bool _isOutputToFile = false;

        private static string _logFolder;

        private static LogLevels _logLevel = LogLevels.W;


        /// <summary>
        /// 初始化日志
        /// </summary>
        /// <param name="logFolder">日志输出目录</param>
        /// <param name="logType">输出类型</param>
        /// <param name="loglevel">日志级别</param>
        public static void Init(string logFolder, LogOutputTypes logType, LogLevels loglevel)
        {
            _logLevel = loglevel;

            // Auto-flush makes each Trace write reach the listeners immediately rather than
            // waiting for an explicit Flush.
            Trace.AutoFlush = true;

            switch (logType)
            {
                case LogOutputTypes.NoLogOutput:
                    Trace.Listeners.Clear();
                    break;
                case LogOutputTypes.DebugView:
                    break;
                case LogOutputTypes.FileAndDebugView:
                    // The flag is set before the folder checks, so an empty or rejected folder
                    // still leaves IsOutputToFile true while LogFolder keeps its previous value.
                    _isOutputToFile = true;

                    if (string.IsNullOrEmpty(logFolder))
                        return;

                    if (logFolder.ToCharArray()
                            .Any(o => Path.GetInvalidPathChars()
                                        .Contains(o)))
                    {
                        return;
                    }

                    if (logFolder.Contains('%'))
                        logFolder = Environment.ExpandEnvironmentVariables(logFolder);

                    try
                    {
                        if (!Directory.Exists(logFolder))
                            Directory.CreateDirectory(logFolder);

                        _logFolder = logFolder;
                    }
                    catch (Exception e)
                    {
                        Trace.Write(e);
                    }

                    break;
            }
        }

        public static string LogFolder
        {
            get
            {
                return _logFolder;
            }
        }

        public static LogLevels LogLevel
        {
            get
            {
                return _logLevel;
            }
        }

        public static bool IsOutputToFile
        {
            get
            {
                return _isOutputToFile;
            }
        }

    }
}
