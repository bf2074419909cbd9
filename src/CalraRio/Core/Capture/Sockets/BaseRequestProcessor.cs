/*
 * Gives every outgoing request a lazily built envelope. On first access the subclass supplies a
 * body type and an object, which is serialized with protobuf and wrapped with a fresh GUID as its
 * id. Replies are matched by comparing a received id with that GUID.
 */
using System;

using System.Linq;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public abstract class BaseRequestProcessor : RequestProcessor
    {
        public ToTargetBodyInfo packageEntity;
        public ToTargetBodyInfo PackageEntity
        {
            get
            {
                // Built once and cached, so the id stays the same on every later access and
                // IsCorrespondingResponse keeps matching it.
                if (packageEntity == null)
                {
                    var tup = CreateContentEntity();
                    packageEntity = new ToTargetBodyInfo()
                    {
                        id = Guid.NewGuid().ToByteArray(),
                        type = tup.bodyType,
                        content = GoogleProtoBufHelper.SerializeToByte(tup.content),
                    };
                }

                return packageEntity;
            }
        }
        protected abstract (BodyTypes bodyType, object content) CreateContentEntity();

        public abstract bool NeedResponse { get; }

        public virtual bool IsCorrespondingResponse(byte[] id)
        {
            return PackageEntity != null && id.SequenceEqual(PackageEntity.id);
        }

        public abstract void OnResult(FeedbackInfo feedback);

        public virtual RequestProcessor OnFailed(SocketError error)
        {
            return null;
        }
    }
}
