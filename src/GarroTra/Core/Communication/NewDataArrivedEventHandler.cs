/*
 * Callback for newly arrived data, carrying payload, id, extension, body type, a TCP flag and the
 * client id.
 */
using GarroTra.Core.Model;

namespace GarroTra.Core.Communication
{
    public delegate void NewDataArrivedEventHandler(byte[] data, byte[] id, byte[] extension, BodyTypes bodyType, bool isFromTCP, string clientId);
}
