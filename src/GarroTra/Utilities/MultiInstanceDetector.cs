namespace GarroTra.Utilities
{
    /// <summary>
    /// The number of mirror instances added in this process, which names the HTTP server thread;
    /// nothing here adds one.
    /// </summary>
    public class MultiInstanceDetector
    {
        public static MultiInstanceDetector Instance { get; } = new MultiInstanceDetector();

        public int Index { get; }
    }
}
