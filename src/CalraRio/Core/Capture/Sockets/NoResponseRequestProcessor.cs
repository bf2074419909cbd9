/*
 * Base for requests that expect no reply; any feedback passed to OnResult is ignored.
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
