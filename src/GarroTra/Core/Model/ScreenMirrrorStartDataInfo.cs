/*
 * Protobuf message carrying only the mirror scale percent; ID is not serialized, and ToString
 * gives JSON.
 */
using ProtoBuf;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class ScreenMirrrorStartDataInfo
    {
        [ProtoMember(1)]
        public float mirror_size_percent { get; set; }

        public Guid ID { get; set; }

        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }
}
