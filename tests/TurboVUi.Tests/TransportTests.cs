/*
 * Runs a protocol listener on a loopback TCP port picked by the OS, then drives it from protocol
 * clients, raw TCP sockets and, separately, a UDP socket. The constructor registers a handler that
 * queues each received RadioStateChangeMsg with its connection and header uid into atServer.
 * NextAtServer takes from that queue, so the tests check what the server got and in what order.
 * Each test gets a fresh listener, which Dispose tears down.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using AsyncSocket;
using DrabeLio.Core.IO.ProtocolSockets;
using DrabeLio.Core.Serialization.TurboVUi_V2;
using ValneTia.IO.Sockets;
using Xunit;

namespace TurboVUi.Tests
{
    /// <summary>
    /// A CT_ProtocolClient and a CT_ProtocolListener over loopback TCP, through the AsyncSocket sockets.
    /// </summary>
    public sealed class TransportTests : IDisposable
    {
        /// <summary>
        /// Shared limit for connecting and for every queue take, so a lost message fails the test
        /// after five seconds instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private readonly TCPAsyncSocketServer server = new TCPAsyncSocketServer();
        private readonly CT_ProtocolListener listener;
        /// <summary>
        /// Keeping the connection and uid with each payload lets a test reply on that connection
        /// and check which frame arrived.
        /// </summary>
        private readonly BlockingCollection<Tuple<object, RadioStateChangeMsg, ushort>> atServer = new BlockingCollection<Tuple<object, RadioStateChangeMsg, ushort>>();
        private readonly int port;

        public TransportTests()
        {
            listener = new CT_ProtocolListener(server);
            listener.RegisterObject<RadioStateChangeMsg>((connection, args) => atServer.Add(Tuple.Create(connection, args.Payload, args.Header.UniqueID)));
            // Port 0 leaves the choice of a free port to the OS, so the bound port is read back
            // from the server afterwards.
            listener.StartListening(new CT_ProtocolV3(), new ValneTia.Networking.IPEndPoint("127.0.0.1", 0));
            port = ((ISocketServer)server).LocalEndPoint.Port;
        }

        public void Dispose()
        {
            listener.Dispose();
        }

        private CT_ProtocolClient Connect()
        {
            var client = new CT_ProtocolClient(new TCPAsyncSocket(10000, new LinkedListStream()), new CT_ProtocolV3());
            var attempted = new ManualResetEventSlim();
            client.OnConnectAttempt += c => attempted.Set();
            client.Connect(new ValneTia.Networking.IPEndPoint("127.0.0.1", port), Wait);
            // Connected is checked only after the connect-attempt event has fired, or after Wait
            // has run out.
            Assert.True(attempted.Wait(Wait) && client.Connected);
            return client;
        }

        private Tuple<object, RadioStateChangeMsg, ushort> NextAtServer()
        {
            Tuple<object, RadioStateChangeMsg, ushort> item;
            // TryTake returns false on timeout, so a missing message fails the assertion rather
            // than blocking.
            Assert.True(atServer.TryTake(out item, Wait));
            return item;
        }

        [Fact]
        public void MessagesArriveEachWayAndSendAndWaitGetsTheReplyOnItsUid()
        {
            using (var client = Connect())
            {
                var atClient = new BlockingCollection<RadioStateChangeMsg>();
                client.RegisterObject<RadioStateChangeMsg>((c, args) => atClient.Add(args.Payload));

                client.Send((object)new RadioStateChangeMsg(true));
                var received = NextAtServer();
                Assert.True(received.Item2.connected);

                // The handler's first argument is the server-side connection, which lets the
                // server push back to this client.
                var connection = (ICT_ProtocolConnection)received.Item1;
                connection.Send(new RadioStateChangeMsg(true));
                RadioStateChangeMsg pushed;
                Assert.True(atClient.TryTake(out pushed, Wait));
                Assert.True(pushed.connected);

                // The server answers the request on its uid; a push on another uid in between
                // must not complete the wait.
                var answer = new Thread(() =>
                {
                    // The request is taken from the queue to learn its uid; the send that follows
                    // it uses a fresh uid with connected false.
                    var request = NextAtServer();
                    connection.Send(new RadioStateChangeMsg(false));
                    connection.Send(new RadioStateChangeMsg(true), request.Item3, true);
                });
                answer.Start();
                // SendAndWait blocks this thread, which is why the answer comes from a second
                // thread. Since the push carries false and the reply true, a true result shows the
                // wait ended on the reply. The as cast gives null for any other type.
                var reply = client.SendAndWait(new RadioStateChangeMsg(false), Wait) as RadioStateChangeMsg;
                answer.Join();
                Assert.NotNull(reply);
                Assert.True(reply.connected);
            }
        }

        [Fact]
        public void UdpSocketWithoutBindEndpointReceivesOnAPortOfItsOwn()
        {
            using (var udp = new UDPAsyncSocket())
            using (var sender = new UdpClient())
            {
                var received = new BlockingCollection<byte[]>();
                udp.OnReceiveData += (socket, data, from, at) => received.Add(data);
                // No endpoint is given, yet the socket is expected to be open already; its
                // OS-assigned port is read from the underlying UdpClient.
                Assert.True(udp.Connected);
                int udpPort = ((System.Net.IPEndPoint)udp.UdpClient.Client.LocalEndPoint).Port;
                sender.Send(new byte[] { 1, 2, 3 }, 3, "127.0.0.1", udpPort);
                byte[] got;
                Assert.True(received.TryTake(out got, Wait));
                Assert.Equal(new byte[] { 1, 2, 3 }, got);
            }
        }

        [Fact]
        public void SplitFrameIsDecodedOnceAndBadChecksumIsDroppedWithoutClosingTheLink()
        {
            using (var raw = new TcpClient("127.0.0.1", port))
            {
                var stream = raw.GetStream();
                byte[] frame = new TurboVUiProtocol().ToBytes(new RadioStateChangeMsg(true), 7, false);
                // Only five bytes are sent, then a 200 ms pause, so the frame's rest probably
                // comes in a later read; the handler must still fire once, with uid 7.
                stream.Write(frame, 0, 5);
                stream.Flush();
                Thread.Sleep(200);
                stream.Write(frame, 5, frame.Length - 5);
                Assert.Equal((ushort)7, NextAtServer().Item3);

                byte[] bad = new TurboVUiProtocol().ToBytes(new RadioStateChangeMsg(true), 8, false);
                // Inverting every bit of one byte corrupts frame 8, which the listener is expected
                // to drop.
                bad[5] ^= 0xFF;
                stream.Write(bad, 0, bad.Length);
                stream.Write(new TurboVUiProtocol().ToBytes(new RadioStateChangeMsg(true), 9, false));
                // Uid 9 being next, with the queue then empty, shows frame 8 was dropped, and the
                // single connection shows the link stayed open.
                Assert.Equal((ushort)9, NextAtServer().Item3);
                Assert.Empty(atServer);
                Assert.Single(listener.GetActiveConnections());
            }
        }
    }
}
