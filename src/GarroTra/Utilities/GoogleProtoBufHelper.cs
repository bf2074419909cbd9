/*
 * Converts objects to and from protobuf-net byte arrays through a MemoryStream, as extension
 * methods. Serializer exceptions are logged through the shared static Log and come back as a null
 * or default(T) result instead of being thrown.
 */
using System;
using System.Linq;
using System.IO;
using ProtoBuf;
namespace GarroTra.Utilities
{
    public static class GoogleProtoBufHelper
    {
        private static Log _log = new Log("GoogleProtoBufHelper");

        public static byte[] SerializeToByte(this object obj)
        {
            // A null object yields null without reaching the serializer.
            if (obj == null)
                return null;
            try
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    Serializer.Serialize(memory, obj);
                    return memory.ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
            return null;
        }

        public static T DeserializeFromByte<T>(this byte[] data)
        {
            try
            {
                // Null data makes the MemoryStream constructor throw, so the catch below logs it
                // and the method returns default(T).
                using (MemoryStream memory = new MemoryStream(data))
                {
                    return Serializer.Deserialize<T>(memory);
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
            return default(T);
        }
    }
}
