/*
 * Marks a request as one that expects a reply from the target.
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
