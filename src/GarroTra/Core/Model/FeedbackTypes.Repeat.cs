namespace GarroTra.Core.Model
{
    /// <summary>
    /// Received acknowledges a request, Refuse declines it, Data carries a result.
    /// </summary>
    public enum FeedbackTypes
    {
        None,
        Received,//已收到
        Refuse,//拒绝
        Data//数据
    }
}
