/*
 * States of a transfer, from None and Wait through Doing to finished, canceled, failed or
 * data-plan-exceeded.
 */
namespace GarroTra.Core.Communication
{
    public enum TransferStatusTypes
    {
        None = 0,
        Wait = 1,
        Doing = 2,
        Finished = 3,
        Canceled = 4,
        Failed = 5,
        DataPlanExceeded = 6
    }
}
