namespace AsyncSocket
{
    // The gateway-side socket types that the delegates of SocketClientAndConnection.cs name. Nothing
    // in this client raises those delegates, so the types carry no members.
    public class SocketClient { }
    public class SocketConnection { }
    public class PacketHeader { }
    public class ReceiveMessageData<T> { }
}
