/*
 * Reasons a transfer ended: OK for success, or not enough disk space, an unknown error, or
 * cancellation.
 */
using GarroTra.Core.Model;

namespace GarroTra.Core.LocalServer
{
    public enum TransferError
    {
        OK,
        NotEnoughDiskSpace,
        UnknownError,
        Canceled
    }
}
