/*
 * Outcome codes for setting up a socket. OK is 0 and each failure has its own value.
 */
namespace GarroTra.Core.Communication
{
    public enum InitSocketResultTypes
    {
        OK = 0,
        VersonCheckFail = 1,
        ConnectFail = 2,
        VerifyFail = 3,
        FailToUpdateDevice = 4,
        AlreadyRunning = 5,
        GetAccountInfo = 6
    }
}
