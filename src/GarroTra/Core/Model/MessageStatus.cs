namespace GarroTra.Core.Model
{
    /// <summary>
    /// Delivery state of a sent message; None is the default.
    /// </summary>
    public enum MessageStatus
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 发送中
        /// </summary>
        Sending,
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// 失败
        /// </summary>
        Fail
    }
}
