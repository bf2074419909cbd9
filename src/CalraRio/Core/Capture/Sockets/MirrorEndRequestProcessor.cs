/*
 * A RetryRequestProcessor subclass that tells the other side a screen-mirroring session has ended.
 */
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public class MirrorEndRequestProcessor : RetryRequestProcessor
    {
        private Log _log = new Log("MirrorEndRequestProcessor");

        public MirrorEndRequestProcessor()
        {
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            // The body type alone carries the message; there is no payload.
            return (BodyTypes.ScreenMirrorEnd, null);
        }

        /// <summary>
        /// The reply is ignored.
        /// </summary>
        public override void OnResult(FeedbackInfo feedback)
        {
        }
    }
}
