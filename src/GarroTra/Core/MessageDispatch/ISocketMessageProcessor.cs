/*
 * A handler declares the body types it wants and processes each SocketMessage of those types.
 */
using GarroTra.Core.Model;
using System.Collections.Generic;

namespace GarroTra.Core.MessageDispatch
{
    //消息处理器，一般处理来源于Socket的消息
    public interface ISocketMessageProcessor
    {
        IReadOnlyList<BodyTypes> InterestedBodyTypes { get; }

        void Process(SocketMessage message);
    }
}
