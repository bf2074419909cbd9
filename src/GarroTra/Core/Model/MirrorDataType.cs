namespace GarroTra.Core.Model
{
    /// <summary>
    /// 镜像数据类型
    /// </summary>
   public  enum MirrorDataType
    {
        /// <summary>
        /// 普通帧
        /// </summary>
        NormalFrame = 0,//普通帧

        /// <summary>
        /// 关键帧
        /// </summary>
        KeyFrame = 1,//关键帧

        /// <summary>
        /// 配置帧
        /// </summary>
        Config = 2,//配置帧
    }
}
