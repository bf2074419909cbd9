/*
 * Callback for arriving data with its id, extension and body type. isFromTCP defaults to false and
 * port to -1.
 */
using GarroTra.Core.Model;

namespace GarroTra.Core.Communication
{
    public delegate void NewDataArrivedEventHandler(byte[] data, byte[] id, byte[] extension, BodyTypes bodyType, bool isFromTCP = false, int port = -1);
}
