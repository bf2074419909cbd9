/*
 * A component that takes ScreenMirrrorDataInfo pieces through Add, runs between Start and Stop,
 * and hands out bytes from Get.
 */
using GarroTra.Core.Model;

namespace CalraRio.Core.Mirror
{
    public interface IDataHandler
    {
        bool IsEncode { get; }

        bool IsFromTCP { get; set; }

        void Add(ScreenMirrrorDataInfo dataInfo);

        void Start();

        void Stop();

        byte[] Get();
    }
}
