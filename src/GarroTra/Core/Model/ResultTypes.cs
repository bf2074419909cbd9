/*
 * Result codes whose Description texts can be read through System.ComponentModel attributes. OK is
 * 0, and the errors run from 1001 to 1010.
 */
using System.ComponentModel;

namespace GarroTra.Core.Model
{
    public enum ResultTypes
    {
        [Description("成功")]
        OK = 0,
        [Description("参数为空")]
        Error_ParamIsNull = 1001,
        [Description("无效的操作参数")]
        Error_InvalidUploadParam = 1002,
        [Description("缺少必要的参数")]
        Error_MissingParam = 1003,
        [Description("无法解析JSON数据")]
        Error_ParseJsonFail = 1004,
        [Description("未知错误")]
        Error_Unknown = 1005,
        [Description("未配对的GarroTra客户端")]
        Error_UnPairedClient = 1006,
        [Description("无已配对的GarroTra客户端")]
        Error_NoPairedClient = 1007,
        [Description("数据解密失败")]
        Error_DecryptError = 1008,
        [Description("空间不足")]
        Error_NotEnoughSpace = 1009,
        [Description("文件已存在")]
        Error_AlreadyExist = 1010,
        /// <summary>
        /// This value lies outside the 1001 to 1010 block. A range check over that block leaves it
        /// out, and sorting by value puts it ahead of every other error.
        /// </summary>
        [Description("本月流量已使用完")]
        Error_DataPlanExceeded = 627
    }
}
