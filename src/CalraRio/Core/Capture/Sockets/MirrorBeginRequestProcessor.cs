/*
 * Builds the request that asks the receiver to begin mirroring and reacts to the receiver's
 * answer. The request carries screen and capture sizes, the mirror size percentage, orientation
 * and optional codec details. The payload is fixed once in the constructor and returned to the
 * base class by CreateContentEntity. OnResult starts screen capture on an accepted reply and stops
 * the mirror otherwise.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public class MirrorBeginRequestProcessor:RetryRequestProcessor
    {
        private ScreenMirrrorBeginDataInfo mirrorInfoEntity;


        private Log _log = new Log(nameof(MirrorBeginRequestProcessor));

        public MirrorBeginRequestProcessor(int screenWidth, int screenHeight, float mirrorSizePercent, bool isPortrait,CodecInfoEntity codecInfoEntity = null, int captureWidth = 0, int captureHeight = 0)
 
        {
            // through_udp is always false here, so this request never asks for a UDP path; the
            // capture sizes stay 0 when the caller does not give them.
            mirrorInfoEntity = new ScreenMirrrorBeginDataInfo()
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


        protected override (BodyTypes bodyType, object content) CreateContentEntity()
        {
            _log.I(mirrorInfoEntity.ToString());
            return (BodyTypes.ScreenMirrorBegin, mirrorInfoEntity);
        }

        public override void OnResult(FeedbackInfo feedback)
        {
            // Both conditions must hold to go on: a Refuse reply, or a non-refuse reply with any
            // nonzero error, stops the session as UnsupportedOperation with isStopByClick false.
            if (feedback.type != FeedbackTypes.Refuse && feedback.error == FeedbackError.Ok)
            {
                MirrorManager.Instance.Service.StartCaptureScreen();
            }
            else
            {
                MirrorManager.Instance.Service.StopMirror(MirrorError.UnsupportedOperation, false );
            }
        }
    }
}
