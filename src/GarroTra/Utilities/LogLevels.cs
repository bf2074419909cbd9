namespace GarroTra.Utilities
{
    /// <summary>
    /// Least to most severe: Log compares levels with "<".
    /// </summary>
    public enum LogLevels
    {
        I,
        W,
        E,
        F
    }
}
