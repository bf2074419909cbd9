/*
 * Contract for a message handler that names the BodyTypes it is interested in and processes
 * SocketMessage instances.
 */
using GarroTra.Core.Model;
using System.Collections.Generic;

namespace GarroTra.Core.MessageDispatch
{
    public interface ISocketMessageProcessor
    {
        IReadOnlyList<BodyTypes> InterestedBodyTypes { get; }

        void Process(SocketMessage message);
    }
}
