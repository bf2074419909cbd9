/*
 * Tagged logger that turns a format and arguments into one line of time, level, tag and message,
 * then sends it to Trace and, when LogConfigure.IsOutputToFile is set, to a Log4netWrapper. The
 * public level methods check only the per-instance enable flag and hand off to Write. Write
 * applies the global level filter from LogConfigure, rewrites the arguments and builds the line.
 * Exceptions inside Write are caught and sent to Trace rather than to the caller.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Diagnostics;

namespace GarroTra.Utilities
{
    public class Log
    {
        /// <summary>
        /// Fields are time, level, tag and message, giving lines shaped like
        /// time|E|GoogleProtoBufHelper|text.
        /// </summary>
        private const string _logLineFormat = "{0}|{1}|{2}|{3}";

        const string formatTimeWithMilliSecond = "yyyyMMdd HH:mm:ss fff";
        private Log4netWrapper _log4net = null;
        private string _tag = string.Empty;
          

        private bool _isEnable = true;
 
        public Log(string tag,bool isEnable = true, Log4netWrapper log4net = null)
        {
            _tag = tag;
            _isEnable = isEnable;
            _log4net = log4net;
        }

        /// <summary>
        /// Leaves _log4net null; Write falls back to Log4netWrapper.Default the first time a line
        /// goes to file.
        /// </summary>
        public Log(string tag, bool isEnable = true)
        {
            _tag = tag;
            _isEnable = isEnable;
        }

        public Log(string tag, Log4netWrapper log4net = null)
        {
            _tag = tag;
            _isEnable = true;
            _log4net = log4net;
        }

        public Log(string tag)
        {
            _tag = tag;
            _isEnable = true;
            _log4net = null;
        }
        public void I(string format, params object[] args)
        {
            if (!_isEnable)
                return;

            Write(_tag, LogLevels.I, format, args);
        }

        public void WriteLine(string format, params object[] args)
        {
            I(format, args);
        }
        public void E(string format, params object[] args)
        {
            if (!_isEnable)
                return;
            Write(_tag, LogLevels.E, format, args);
        }
        public void E(Exception ex)
        {
            if (!_isEnable)
                return;
            // The exception text is passed as the format with no arguments, so it is logged
            // literally unless it contains "{0}". In that case string.Format is attempted, and a
            // failure drops the line.
            Write(_tag, LogLevels.E, ex.ToString());
        }
        public void W(string format, params object[] args)
        {
            if (!_isEnable)
                return;
            Write(_tag, LogLevels.W, format, args);
        }

        public void F(string format, params object[] args)
        {
            if (!_isEnable)
                return;
            Write(_tag, LogLevels.F, format, args);
        }
 

        private void Write(string tag, LogLevels logLevel, string format, params object[] args)
        {
            // Levels that compare below the global LogConfigure.LogLevel are dropped before any
            // formatting work.
            if (logLevel < LogConfigure.LogLevel)
            {
                return;
            }
            try
            {
                // An omitted params argument arrives as an empty array, so this returns only when
                // a caller passes a null array explicitly.
                if(args == null)
                {
                    return;
                }

                // Arguments are rewritten in place: null becomes "Null", and any value whose text
                // exceeds 1000 characters is cut. A 1500-character string becomes its first 1000
                // characters plus "...", 1003 in total. An array supplied by the caller is changed
                // as well.
                for (int i = 0; i < args.Length; i++)
                {

                    if (args[i] == null)
                    {
                        args[i] = "Null";
                    }


                    if (args[i].ToString().Length > 1000)
                    {
                        args[i] = args[i].ToString().Substring(0, 1000) + "...";
                    }
                }

                string msg = string.Empty;
                // Formatting runs only when "{0}" appears; otherwise the format is logged as is
                // and the arguments are ignored. A format error leaves msg empty, so the line is
                // skipped.
                if (format.Contains("{0}"))
                {
                    try
                    {
                        msg = string.Format(format, args);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    msg = format;
                }

                // Whitespace-only messages trim to empty and are not written.
                msg = msg.Trim();

                if (!string.IsNullOrEmpty(msg))
                {
                    string log = string.Format(_logLineFormat,
                        DateTime.Now.ToString(formatTimeWithMilliSecond), logLevel, tag, msg);
                    Trace.WriteLine(log);
                    if (LogConfigure.IsOutputToFile)
                    {
                        // Binds lazily to the shared default wrapper, and this instance keeps it
                        // for later calls.
                        if (_log4net == null)
                        {
                            _log4net = Log4netWrapper.Default;
                        }

                        _log4net.Info(log);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
        }
    }
}
