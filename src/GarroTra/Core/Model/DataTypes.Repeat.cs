namespace GarroTra.Core.Model
{
    /// <summary>
    /// Kind of content a record holds; None is the default.
    /// </summary>
    public enum DataTypes
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 通知
        /// </summary>
        Notification,
        /// <summary>
        /// 短信
        /// </summary>
        SMS,
        /// <summary>
        /// 彩信
        /// </summary>
        MMS,
        /// <summary>
        /// 来电信息
        /// </summary>
        IncommingCall,
        /// <summary>
        /// 设备信息
        /// </summary>
        Device,
        /// <summary>
        /// 未接来电
        /// </summary>
        MissedCall
    }
}
