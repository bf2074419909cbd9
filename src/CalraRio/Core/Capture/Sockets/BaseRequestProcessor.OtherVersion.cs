/*
 * Base for every request sent to the target. A subclass supplies a body type and a content object,
 * and PackageEntity wraps them once into a ToTargetBodyInfo with a fresh GUID id and
 * protobuf-serialized content. Feedback is matched to the request through that id and then
 * delivered to OnResult.
 */
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Linq;

namespace CalraRio.Core.Capture.Sockets
{
    // Request
    public abstract class BaseRequestProcessor : RequestProcessor
    {
        // Message Content
        public ToTargetBodyInfo packageEntity;

        public ToTargetBodyInfo PackageEntity
        {
            get
            {
                // Built lazily and cached, so the id stays the same on every later read, including
                // resends, and feedback can still be matched.
                if (packageEntity == null)
                {
                    (BodyTypes, object) content = CreateContentEntity();
                    packageEntity = new ToTargetBodyInfo
                    {
                        id = Guid.NewGuid().ToByteArray(),
                        type = content.Item1,
                        content = GoogleProtoBufHelper.SerializeToByte(content.Item2)
                    };
                }
                return packageEntity;
            }
        }

        public abstract bool NeedResponse { get; }

        /// <summary>
        /// Compares the given id byte by byte with the cached envelope id. Reading PackageEntity
        /// here builds the envelope if it does not exist yet.
        /// </summary>
        public virtual bool IsCorrespondingResponse(byte[] id)
        {
            return PackageEntity == null ? false : id.SequenceEqual(PackageEntity.id);
        }

        /// <summary>
        /// By default a failure produces no follow-up request.
        /// </summary>
        public virtual RequestProcessor OnFailed(SocketError error)
        {
            return null;
        }

        protected abstract (BodyTypes, object) CreateContentEntity();

        public abstract void OnResult(FeedbackInfo feedback);
    }
}
