/*
 * Wraps one encoded frame with its data-type flag, frame index and presentation time, and at
 * construction turns it into the list of requests used to send it. IsConfigFrame is true only for
 * the Config type.
 */
using System.Collections.Generic;
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;

namespace CalraRio.Core.Capture.Model
{
    public class MirrorFrameData
    {
        private byte[] data;

        private MirrorDataType flags;

        private int frameIndex;

        private long presentationTime;

        public bool IsConfigFrame
        {
            get { return flags == MirrorDataType.Config; }
        }

        public MirrorFrameData(byte[] data, MirrorDataType flags, int frameIndex, long presentationTime)
        {
            this.data = data;
            this.flags = flags;
            this.frameIndex = frameIndex;
            this.presentationTime = presentationTime;
            PrepareRequest();
        }

        public int FrameIndex
        {
            get { return frameIndex; }
        }

        public List<FrameDataRequestProcessor> FrameDataRequestList { get; private set; }

        private void PrepareRequest()
        {
            FrameDataRequestList = new List<FrameDataRequestProcessor>();
            var dataLength = data.Length;
            // The whole buffer becomes a single request that starts at offset 0 and spans
            // data.Length bytes, so the list holds exactly one entry; a null buffer throws here.
            var framePackageRequest = new FrameDataRequestProcessor(flags, frameIndex, data, 0, 1, dataLength, presentationTime, false);
            FrameDataRequestList.Add(framePackageRequest);
        }
    }
}
