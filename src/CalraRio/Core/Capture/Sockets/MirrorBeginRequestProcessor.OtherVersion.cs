/*
 * Announces screen and capture dimensions, orientation, size percent and optional codec info to
 * the target before frames flow. A reply that is neither Refuse nor carries an error moves the
 * service to Mirroring. Any other reply stops the mirror with UnsupportedOperation.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Core;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public class MirrorBeginRequestProcessor : RetryRequestProcessor
    {

        private ScreenMirrrorBeginDataInfo mirrorInfoEntity;

        private Log _log = new Log("MirrorBeginRequestProcessor");
        public MirrorBeginRequestProcessor(int screenWidth, int screenHeight, float mirrorSizePercent, bool isPortrait, CodecInfoEntity codecInfoEntity = null, int captureWidth = 0, int captureHeight = 0)
        {
            // through_udp is always false here, and captureWidth and captureHeight default to 0
            // when they are not given.
            mirrorInfoEntity = new ScreenMirrrorBeginDataInfo
            {
                screen_width = screenWidth,
                screen_height = screenHeight,
                mirror_size_percent = mirrorSizePercent,
                is_portrait = isPortrait,
                through_udp = false,
                capture_height = captureHeight,
                capture_width = captureWidth,
                codec_info = codecInfoEntity
            };
            _log.I(mirrorInfoEntity.ToString());
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            _log.I(mirrorInfoEntity.ToString());
            return (BodyTypes.ScreenMirrorBegin, mirrorInfoEntity);
        }

        public override void OnResult(FeedbackInfo feedback)
        {
            // Both conditions must hold: a non-Refuse reply that has an error set still stops the
            // mirror.
            if (feedback.type != FeedbackTypes.Refuse && feedback.error == FeedbackErrors.None)
            {
                MirrorManager.Instance.Service.StartCaptureScreen();
            }
            else
            {
                MirrorManager.Instance.Service.StopMirror(MirrorError.UnsupportedOperation);
            }
        }
    }
}
