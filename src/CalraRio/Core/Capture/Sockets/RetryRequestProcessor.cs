/*
 * Allows one retry: the first OnFailed returns this same processor for resending, and every later
 * failure returns null.
 */
using System.Net.Sockets;

namespace CalraRio.Core.Capture.Sockets
{
    public abstract class RetryRequestProcessor : NeedResponseRequestProcessor
    {
        private bool hasRetried = false;
        public override RequestProcessor OnFailed(SocketError error)
        {
            //Only retry the first time send
            if (!hasRetried)
            {
                hasRetried = true;
                return this;
            }
            else
            {
                return null;
            }
        }
    }
}
