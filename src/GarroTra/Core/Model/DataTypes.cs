/*
 * Kinds of phone data an item can hold, with None as 0.
 */
namespace GarroTra.Core.Model
{
    public enum DataTypes
    {
        None = 0,
        Notification = 1,
        SMS = 2,
        MMS = 3,
        IncommingCall = 4,
        Device = 5,
        MissedCall = 6
    }
}
