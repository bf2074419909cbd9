/*
 * Callback that hands over one piece of screen-mirror data as a byte array.
 */
namespace GarroTra.Core.Data
{
    public delegate void OnScreenMirrorDataArrivedEventHandle(byte[] data);
}
