/*
 * Pairs a decoded payload of the registered type with the packet header it arrived in, and is
 * handed to message callbacks.
 */
using DrabeLio.Core.ApplicationModels.PacketStructure;

namespace DrabeLio.Core.IO.MessageDispatcher
{
    public class MessageReceivedArgs<TPayloadType>
    {
        public MessageReceivedArgs(TPayloadType payload, PacketHeader header) 
        {
            Payload = payload;
            Header = header;
        }

        public TPayloadType Payload { get; private set; }
        public PacketHeader Header { get; private set; }
    }
}
