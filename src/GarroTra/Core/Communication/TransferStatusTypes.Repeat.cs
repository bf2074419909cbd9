/*
 * Transfer progress states. None is the zero value, followed by Wait, Doing and the ending states.
 */
namespace GarroTra.Core.Communication
{
    public enum TransferStatusTypes
    {
        None,
        Wait,
        Doing,
        Finished,
        Canceled,
        Failed,
        DataPlanExceeded
    }
}
