/*
 * Tells the target that mirroring is ending. The body carries no content object, and any feedback
 * is ignored.
 */
using GarroTra.Core;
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
			return (BodyTypes.ScreenMirrorEnd, null);
		}

        public override void OnResult(FeedbackInfo feedback)
        {
        }
    }
}
