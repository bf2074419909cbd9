/*
 * Sends this machine's client info, read from the mirror service at construction, and handles the
 * receiver's info sent back. A Data feedback is deserialized with protobuf. Audio is stopped when
 * the reply carries this machine's own GUID, or prepared for the peer's type when the peer
 * supports audio, and screen capture is then prepared. Any other feedback type, or an exception
 * while handling the reply, stops the mirror with an Unknown error.
 */
using System;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Remote;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public class ExchangeClientInfoRequestProcessor:RetryRequestProcessor
    {
        private MirrorClientInfo selfClientInfo;
        private Log _log = new Log(nameof(ExchangeClientInfoRequestProcessor));

        public ExchangeClientInfoRequestProcessor()
        {
            selfClientInfo = MirrorManager.Instance.Service.SelfClientInfo;
        }

        protected override (BodyTypes bodyType, object content) CreateContentEntity()
        {
            _log.I(selfClientInfo.ToString());
            return (BodyTypes.ExchangeClientInfo, selfClientInfo);
        }

        public override void OnResult(FeedbackInfo feedback)
        {
            var mgr = MirrorManager.Instance;

            if (feedback.type == FeedbackTypes.Data)
            {
                try
                {
                    MirrorClientInfo info = GoogleProtoBufHelper.DeserializeFromByte<MirrorClientInfo>(feedback.result);

                    if (info.id == UserDataCollection.Instance.MachineGUID)
                    {
                        MirrorManager.Instance.AudioService.StopAudio();
                    }
                    else if (info.supportAudio)
                    {
                        
                        MirrorManager.Instance.AudioService.PrepareAudio(info.type);
                    }
                   
                    mgr.Service.PrepareCaptureScreen(info);

                    _log.I("ExchangeCliectInfo Result");

                    // Returning here is the only way to skip the StopMirror call below; an
                    // exception falls through to it.
                    return;
                }
                catch (Exception e)
                {
                    _log.E(e);
                }
            }

            mgr.Service.StopMirror(error: MirrorError.Unknown, isStopByClick: false);


        }
    }
}
