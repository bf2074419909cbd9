/*
 * Maps MirrorQuality to a capture scale factor: Normal 0.5, High 0.75 and Ultra 1, and any other
 * value yields 0.
 */
namespace CalraRio.Core.Capture.Core
{
    public static class MirrorQualityExtension
    {
        public static float Value(this MirrorQuality quality)
        {
            switch (quality)
            {
                case MirrorQuality.Normal:
                    return 0.5f;

                case MirrorQuality.High:
                    return 0.75f;

                case MirrorQuality.Ultra:
                    return 1f;
            }
            return 0f;
        }
    }
}
