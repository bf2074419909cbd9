namespace GarroTra.Utilities
{
    /// <summary>
    /// Where LogConfigure.Init sends log lines.
    /// </summary>
    public enum LogOutputTypes
    {
        /// <summary>
        /// All trace listeners are removed.
        /// </summary>
        NoLogOutput,

        /// <summary>
        /// Trace output only.
        /// </summary>
        DebugView,

        /// <summary>
        /// Trace output plus a log4net file in the log folder.
        /// </summary>
        FileAndDebugView
    }
}
