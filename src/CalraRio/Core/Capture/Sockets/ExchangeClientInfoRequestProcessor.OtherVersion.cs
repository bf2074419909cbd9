/*
 * Sends this PC's MirrorClientInfo to the target right after connecting. On a Data reply, it
 * decodes the target's own client info and passes it to PrepareCaptureScreen to start capture. Any
 * other reply type, or an exception while decoding or preparing, stops mirroring with
 * MirrorError.Unknown.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;

namespace CalraRio.Core.Capture.Sockets
{
    public class ExchangeClientInfoRequestProcessor : RetryRequestProcessor
    {

        private MirrorClientInfo selfClientInfo;
        private Log _log = new Log("ExchangeClientInfoRequestProcessor");

        public ExchangeClientInfoRequestProcessor()
        {
            selfClientInfo = MirrorManager.Instance.Service.SelfClientInfo;
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            _log.I(selfClientInfo.ToString());
            return (BodyTypes.ExchangeClientInfo, selfClientInfo);
        }

        public override void OnResult(FeedbackInfo feedback)
        {
            MirrorManager manager = MirrorManager.Instance;
            if (feedback.type == FeedbackTypes.Data)
            {
                try
                {
                    // Exceptions thrown by PrepareCaptureScreen are caught here too, so a failed
                    // capture start also ends in StopMirror.
                    manager.Service.PrepareCaptureScreen(GoogleProtoBufHelper.DeserializeFromByte<MirrorClientInfo>(feedback.result));
                    _log.I("ExchangeCliectInfo Result");
                    return;
                }
                catch (Exception e)
                {
                    _log.E(e);
                }
            }
            manager.Service.StopMirror(MirrorError.Unknown);
        }

    }
}
