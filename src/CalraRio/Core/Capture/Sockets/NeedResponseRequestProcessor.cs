/*
 * Marks requests that expect a feedback reply; subclasses supply content and OnResult.
 */
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public abstract class NeedResponseRequestProcessor : BaseRequestProcessor
    {
        public override bool NeedResponse => true;
    }
}
