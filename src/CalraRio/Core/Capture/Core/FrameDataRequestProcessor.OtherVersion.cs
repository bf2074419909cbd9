/*
 * Wraps one chunk of a captured frame as a request that expects no reply. The constructor copies
 * the chunk's type, indices, lengths and timing into a ScreenMirrrorDataInfo. CreateContentEntity
 * hands that to the base class as a ScreenMirrorData body, and FrameData serializes the resulting
 * envelope for sending.
 */
using CalraRio.Core.Capture.Sockets;
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;

namespace CalraRio.Core.Capture.Core
{
    public class FrameDataRequestProcessor : NoResponseRequestProcessor
    {
        public MirrorDataType Flags
        {
            get;
            private set;
        }

        public int FrameIndex
        {
            get;
            private set;
        }
        public int PackageIndex
        {
            get;
            private set;
        }
        public int PackageTotal
        {
            get;
            private set;
        }
        public bool ThroughUDP { get; set; }

        public ScreenMirrrorDataInfo MirrorDataEntity { get; private set; }

        public FrameDataRequestProcessor(MirrorDataType flags, int frameIndex, byte[] data, int packageIndex, int packageTotal, int totalLength, long presentationTime, bool throughUDP)
        {
            Flags = flags;
            FrameIndex = frameIndex;
            PackageIndex = packageIndex;
            PackageTotal = packageTotal;
            ThroughUDP = throughUDP;
            // The entity is built once here, and the base class serializes exactly these values
            // into PackageEntity. ThroughUDP is not part of it, so setting ThroughUDP later leaves
            // the sent data unchanged.
            MirrorDataEntity = new ScreenMirrrorDataInfo
            {
                data = data,
                data_type = flags,
                frame_index = frameIndex,
                package_total = packageTotal,
                package_index = packageIndex,
                total_length = totalLength,
                presentation_time = presentationTime,
            };
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            return (BodyTypes.ScreenMirrorData, MirrorDataEntity);
        }

        /// <summary>
        /// True only for the KeyFrame type; every other MirrorDataType counts as non-key.
        /// </summary>
        public bool IsKeyFrame { get { return Flags == MirrorDataType.KeyFrame; } }

        /// <summary>
        /// Serializes the whole envelope, including its id and body type, and passes it to
        /// DataSender.getPackage with EncryptTypes.None. Each read serializes again.
        /// </summary>
        public byte[] FrameData { get { return DataSender.getPackage(GoogleProtoBufHelper.SerializeToByte(PackageEntity), null, EncryptTypes.None); } }
    }
}
