/*
 * Contract for a pending socket request: it supplies the entity to send, says if a reply is
 * needed, matches replies by id and takes the feedback or error.
 */
using GarroTra.Core.Model;

namespace CalraRio.Core.Capture.Sockets
{
    public interface RequestProcessor
    {
        bool IsCorrespondingResponse(byte[] id);

        ToTargetBodyInfo PackageEntity
        {
            get;
        }

        void OnResult(FeedbackInfo feedback);

        /// <param name="error"> error: 错误详情</param>
        RequestProcessor OnFailed(SocketError error);

        bool NeedResponse
        {
            get;
        }
    }
}
