/*
 * Marks a request as needing no reply and ignores any feedback that still arrives.
 */
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public abstract class NoResponseRequestProcessor : BaseRequestProcessor
    {
        public override void OnResult(FeedbackInfo feedback)
        {
        }

        public override bool NeedResponse => false;
    }
}
