/*
 * Transfer error outcomes. OK is the zero value, so it is the default.
 */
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
