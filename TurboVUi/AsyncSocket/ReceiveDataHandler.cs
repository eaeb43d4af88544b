/*
 * Declares a callback type taking a UDP socket and received bytes.
 */
using System.Net.Sockets;
using AsyncSocket;

namespace AsyncSocket
{
    public delegate void ReceiveDataHandler(UDPAsyncSocket socket, byte[] data);
    
}
