namespace GarroTra.Utilities
{
    /// <summary>
    /// Log levels from least to most severe; Log drops lines below LogConfigure.LogLevel by
    /// comparing with "<", so the order matters. The name is printed in each log line.
    /// </summary>
    public enum LogLevels
    {
        I,
        W,
        E,
        F
    }
}
