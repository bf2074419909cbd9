/*
 * Defines four mirror quality levels and maps each to a fraction: Ultra 1, High 0.75, Normal 0.5,
 * and Low 0.25.
 */
namespace CalraRio.Core.Capture.Core
{
    public enum MirrorQuality
    {
        Low = 0,
        Normal = 1,
        High = 2,
        Ultra = 3,
    }

    public static class MirrorQualityExtension
    {
        public static float Value(this MirrorQuality quality)
        {
            switch (quality)
            {
                case MirrorQuality.Ultra:
                    return 1f;
                case MirrorQuality.High:
                    return (float)3 / 4;
                case MirrorQuality.Normal:
                    return (float)2 / 4;
                case MirrorQuality.Low:
                    return (float)1 / 4;
                // Any value cast from outside the defined range lands here.
                default:
                    return (float)0 / 4;
            }
        }
    }
}
