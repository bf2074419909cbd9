/*
 * Quality levels from Low up to Ultra. Low is the zero value, so it is the default.
 */
namespace CalraRio.Core.Capture.Core
{
    public enum MirrorQuality
    {
        Low,
        Normal,
        High,
        Ultra,
    }
}
