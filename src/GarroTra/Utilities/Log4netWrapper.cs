/*
 * Builds a log4net logger that appends plain message lines to a size-rolled file under
 * LogConfigure.LogFolder, behind an Info method that tolerates a null logger. Log uses the lazily
 * created Default instance when writing to file. If the folder is unset or missing when a wrapper
 * is constructed, its logger stays null and Info drops every line for that instance.
 */
using System;
using System.Dynamic;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.Diagnostics;

namespace GarroTra.Utilities
{
    public class Log4netWrapper
    {
        private const int MaxLogFiles = 20;
        private const string DatePattern = "_yyyyMMddHHmm";
        private const string MaxLogSize = "2MB";
        private ILog _log = null;
        /// <summary>
        /// Created on the first access of Default and cached afterwards, even when its logger came
        /// back null, so a folder created later is not picked up by it.
        /// </summary>
        private static Log4netWrapper _default = null;

        public Log4netWrapper(string moduleName)
        {
            _log = create(moduleName); 
        }

        public void Info(string content)
        {
            if(_log != null)
                _log.Info(content);
        }

        public static Log4netWrapper Create(string moduleName = "Main")
        {
            return new Log4netWrapper(moduleName);
        }

        public static Log4netWrapper Default
        {
            get
            {
                if (_default == null)
                {
                    _default = Create("Main");
                }
                return _default;
            }
        }
        
        private ILog create(string loggerName)
        {
            try
            {
                if (string.IsNullOrEmpty(LogConfigure.LogFolder) || !Directory.Exists(LogConfigure.LogFolder)) 
                {
                    return null;
                }

                if (!Directory.Exists(LogConfigure.LogFolder))
                {
                    return null;
                }

                string fileName = Path.Combine(LogConfigure.LogFolder, loggerName + ".log");

                // Configures the default log4net repository in code rather than from a config
                // file. Threshold and logger Level at Debug let Info calls through.
                var hierarchy = (Hierarchy)LogManager.GetRepository();
                hierarchy.Threshold = Level.Debug;

                // Each call makes a new logger under the same fixed name and gives it its own
                // appender. The file comes from loggerName, so "Main" writes to Main.log in the
                // log folder.
                var logger = hierarchy.LoggerFactory.CreateLogger(hierarchy, @"LoggerA"); 
                logger.Hierarchy = hierarchy;
                logger.AddAppender(CreateFileAppender(loggerName, fileName));
                logger.Repository.Configured = true;
                logger.Level = Level.Debug;

                return new LogImpl(logger);
            }
            catch(Exception)
            {
                
            }

            return null;
        }

        private static IAppender CreateFileAppender(string name, string fileName)
        {
            var layout = new PatternLayout();
            // Only the message and a newline are written, because Log.Write already puts time,
            // level and tag into the message.
            layout.ConversionPattern = @"%message%newline";
            layout.ActivateOptions();

            var appender = new RollingFileAppender();
            appender.Name = name;
            appender.File = fileName;
            appender.AppendToFile = true;
            // Rolls when the file reaches 2MB and keeps at most 20 backups. MinimalLock holds the
            // file open only while each entry is written.
            appender.MaxSizeRollBackups = MaxLogFiles;
            appender.RollingStyle = RollingFileAppender.RollingMode.Size;
            appender.MaximumFileSize = MaxLogSize;
            appender.Layout = layout;
            appender.LockingModel = new FileAppender.MinimalLock();
            appender.StaticLogFileName = false; 
            appender.ActivateOptions();
            return appender;
        }
    }
}
