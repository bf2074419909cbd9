/*
 * Three choices of log output: none, DebugView only, or a file plus DebugView.
 */
namespace GarroTra.Utilities
{
    public enum LogOutputTypes
    {
        NoLogOutput,
        DebugView,
        FileAndDebugView
    }
}
