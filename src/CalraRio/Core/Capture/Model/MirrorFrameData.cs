/*
 * Wraps one encoded mirror frame (its bytes, data-type flag, index and presentation time). The
 * constructor turns the frame into one FrameDataRequestProcessor covering the whole buffer, which
 * callers then read from FrameDataRequestList; IsConfigFrame marks config frames.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using System.Collections.Generic;

namespace CalraRio.Core.Capture.Model
{
    public class MirrorFrameData
    {
        private byte[] data;
        private MirrorDataType flags;
        private int frameIndex;
        private long presentationTime;

        public bool IsConfigFrame => flags == MirrorDataType.Config;

        public MirrorFrameData(byte[] data, MirrorDataType flags, int frameIndex, long presentationTime)
        {
            this.data = data;
            this.flags = flags;
            this.frameIndex = frameIndex;
            this.presentationTime = presentationTime;
            // This has to run after the fields are assigned, because the request is built from
            // them.
            PrepareRequest();
        }

        public int FrameIndex => frameIndex;

        public List<FrameDataRequestProcessor> FrameDataRequestList { get; private set; }

        private void PrepareRequest()
        {
            FrameDataRequestList = new List<FrameDataRequestProcessor>();
            // Passing data.Length sends the whole frame as a single request; a null data array
            // throws here.
            var request = new FrameDataRequestProcessor(flags, frameIndex, data, 0, 1, data.Length, presentationTime, false);
            FrameDataRequestList.Add(request);
        }
    }
}
