/*
 * Socket state and error codes, plus the contract every outgoing request follows: it exposes its
 * body entity, says whether it needs a response, matches a response by id, and handles a result or
 * a failure.
 */
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    /// <summary>
    /// MirrorService casts these values to MirrorStatus, so their numbers must stay aligned with
    /// it.
    /// </summary>
    public enum SocketStatus
    {
        Connecting = 0,
        Connected = 1,
        Disconnected = 2
    }

    /// <summary>
    /// MirrorService casts these values to MirrorError, so 0 to 4 must keep the same meanings
    /// there.
    /// </summary>
    public enum SocketError
    {
        Ok = 0,
        Unknown = 1,
        ClientNetworkDown = 2,
        ServerClosed = 3,
        ServerNetworkDown = 4
    }

    public interface RequestProcessor
    {
        bool IsCorrespondingResponse(byte[] id);

        ToTargetBodyInfo PackageEntity { get; }

        void OnResult(FeedbackInfo feedback);

        /// <summary>
        /// A failure handler returns a RequestProcessor, which lets a caller receive a request to
        /// send in its place.
        /// </summary>
        RequestProcessor OnFailed(SocketError error);

        bool NeedResponse { get; }
    }
}
