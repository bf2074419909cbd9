/*
 * Callback invoked with the id of a pairing request.
 */
namespace GarroTra.Core.LocalServer
{
    public delegate void PairEventHandler(string requestID);
}
