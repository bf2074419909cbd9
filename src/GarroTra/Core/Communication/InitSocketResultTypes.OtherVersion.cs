/*
 * Outcomes of socket initialisation. Only FailToUpdateDevice has a Description attribute, and its
 * text equals the member name.
 */
using System.ComponentModel;

namespace GarroTra.Core.Communication
{
    public enum InitSocketResultTypes
    {
        OK,
        VersonCheckFail,
        ConnectFail,
        VerifyFail,
        [Description("FailToUpdateDevice")]
        FailToUpdateDevice,
        AlreadyRunning,
        GetAccountInfo,
    }
}
