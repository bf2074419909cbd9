/*
 * Category codes for user data records. The numbers are explicit and have gaps, so a new member
 * needs an unused value stated explicitly rather than the next integer.
 */
namespace CalraRio.Core.Remote
{
    public enum UserDataType
    {
        AppSatrtup = 1, //启动
        AppCrash = 2,   //关闭

        FailToConnectTV = 4,        //连接失败或者镜像异常

        Feedback = 5,               //反馈

        MirrorDuration = 6,         //镜像时长

        SendFile = 7,               //传输文件大小

        AppSatrt = 12,              //启动
        AppStop = 13,               //退出

        Toolbox = 15,               //点击toolbox

        PairResult = 17,            //配对结果

        ButtonClickEvent = 100, //按钮点击事件
    }
}
