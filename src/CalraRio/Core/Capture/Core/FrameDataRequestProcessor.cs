/*
 * Wraps one piece of a screen frame as a request that expects no response. The constructor records
 * the frame and package indices and builds the ScreenMirrrorDataInfo body, which
 * CreateContentEntity tags as ScreenMirrorData. FrameData produces the bytes to send by
 * protobuf-serializing the inherited PackageEntity and framing it unencrypted, the same way
 * SocketHandler.SendPackage does.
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
        public MirrorDataType Flags { get; private set; }

        public int FrameIndex { get; private set; }

        public int PackageIndex { get; private set; }

        public int PackageTotal { get; private set; }

        public bool ThroughUDP { get; set; }

        public ScreenMirrrorDataInfo MirrorDataEntity { get; private set; }

        /// <summary>
        /// True only for KeyFrame packets.
        /// </summary>
        public bool IsKeyFrame { get => Flags == MirrorDataType.KeyFrame; }

        /// <summary>
        /// Built anew on every read, with nothing cached, so repeated reads repeat the
        /// serialization.
        /// </summary>
        public byte[] FrameData { get => DataSender.getPackage(GoogleProtoBufHelper.SerializeToByte(PackageEntity), null, EncryptTypes.None) ; }

        public FrameDataRequestProcessor(MirrorDataType flags, int frameIndex, byte[] data, int packageIndex, int packageTotal, int totalLength, long presentationTime, bool throughUDP)
        {
            Flags = flags;
            FrameIndex = frameIndex;
            PackageIndex = packageIndex;
            PackageTotal = packageTotal;
            ThroughUDP = throughUDP;

            MirrorDataEntity = new ScreenMirrrorDataInfo()
            {
                data = data,
                data_type = flags,
                frame_index = frameIndex,
                package_total = packageTotal,
                package_index = packageIndex,
                total_length = totalLength,
                presentation_time = presentationTime
            };
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            return (BodyTypes.ScreenMirrorData, MirrorDataEntity);
        }
    }
}
