/*
 * Contract for a handler of mirror data. It takes ScreenMirrrorDataInfo through Add, has Start and
 * Stop, returns bytes from Get, and carries encoding and TCP flags.
 */
using GarroTra.Core.Model;

namespace CalraRio.Core.Mirror{
    public interface IDataHandler
    {
        bool IsEncode { get; }
        
        bool IsFromTCP
        {
            get;
            set;
        }
        void Add(ScreenMirrrorDataInfo dataInfo);
        void Start();
        void Stop();
        byte[] Get();
    }
}
