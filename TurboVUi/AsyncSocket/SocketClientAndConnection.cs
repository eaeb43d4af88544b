/*
 * Declares the callback signatures for client connect and disconnect and for received messages;
 * the generic form hands over a typed message with its receive data.
 */
namespace AsyncSocket
{
    public delegate void OnSocketConnectDel(SocketClient client);
    public delegate void OnSocketDisconnectDel(SocketClient client, string closeReason);
    public delegate void OnReceiveMessageDel(SocketConnection sockconn, object obj, PacketHeader packetHeader, byte[] data);
    public delegate void OnReceiveMessageDel<T>(SocketConnection sockconn, T msg, ReceiveMessageData<T> data);
}
