/*
 * Wraps a packet object socket client with heartbeat pings, idle disconnection and request/reply
 * waits. A timer starts when a connection attempt succeeds. On each tick it disconnects if nothing
 * has arrived for DisconnectIfNoRecv while DisconnectOnNoPing is true, and otherwise pings if
 * LastTx is older than SendHeartbeatFrequency. Every incoming packet first completes any WaitEvent
 * waiting on its header id, then goes to the ObjectDispatcher for the typed callbacks registered
 * here. SendAndWait registers its WaitEvent under a fresh id before sending, so a fast reply is
 * not lost.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using ValneTia.IO.Sockets;
using ValneTia.IO.Sockets.ObjectSockets;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Logging;
using DrabeLio.Core.Serialization;
using DrabeLio.Core.IO.MessageDispatcher;
using System.Threading;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    /// <summary>
    /// Subclass of ObjectSocketClient where the object is a packet,
    /// adding automatic ping transmission and disconnection detection.
    /// </summary>
    public class CT_ProtocolClient : ObjectSocketClient<Packet>, ICT_ProtocolClient
    {
        #region Variables
        private bool isDisposed = false; // To detect redundant calls

        /// <summary>
        /// Last header id handed out by GetHeaderId; it is read and written only under lock(this).
        /// </summary>
        private ushort uidCounter;
        private readonly ObjectDispatcher dispatcher;
        /// <summary>
        /// Pending SendAndWait entries keyed by header id; every access locks the dictionary
        /// itself, because the receive handler and callers of SendAndWait can reach it at the same
        /// time.
        /// </summary>
        private readonly Dictionary<ushort, WaitEvent> waitEvents;
        private readonly System.Threading.Timer pingTimer;
        private AbstractCT_SocketSerializer serializer;
        #endregion

        #region Constructors
        public CT_ProtocolClient(ISocket socket, AbstractCT_SocketSerializer serializer)
            : base(socket, serializer)
        {
            if (socket == null) throw new ArgumentNullException("socket");
            if (serializer == null) throw new ArgumentNullException("serializer");

            this.serializer = serializer;
            // Defaults are a 10 s receive timeout and a 3 s tick. The idle check runs only on a
            // tick, so a silent peer is noticed up to one period after the limit.
            this.DisconnectIfNoRecv = TimeSpan.FromSeconds(10);
            this.SendHeartbeatFrequency = TimeSpan.FromSeconds(3);

            this.Socket.ConnectionAttempted += new OnAsyncSocketEventDel(Socket_ConnectionAttempted);
            this.Socket.DataReceived += new OnAsyncSocketEventDel(Socket_DataReceived);

            this.OnPacketReceived += new PacketReceivedHandler<Packet>(protocol_connection_MessageReceived);

            this.uidCounter = 0;
            this.waitEvents = new Dictionary<ushort, WaitEvent>();
            this.dispatcher = new ObjectDispatcher();
            // Created stopped (due time and period -1); Socket_ConnectionAttempted or the
            // DisconnectOnNoPing setter starts it.
            this.pingTimer = new System.Threading.Timer(this.TimerPing, null, -1, -1);
        }
        #endregion

        #region Properties        
        public TimeSpan DisconnectIfNoRecv { get; private set; }
        public TimeSpan SendHeartbeatFrequency { get; private set; }

        private bool disconnectOnNoPing = true;

        /// <summary>
        /// If true the connection will be maintained by the character recognized header type heart beat ping.
        /// If false the connection will not be maintained.
        /// </summary>
        public bool DisconnectOnNoPing
        {
            get { return this.disconnectOnNoPing; }
            set
            {
                // LastRx is reset first, so switching the check on does not disconnect at once on
                // an old stamp. The timer then restarts with an immediate tick at the new period:
                // 3 s when checking, 5 min when not.
                LastRx = DateTime.UtcNow;
                this.disconnectOnNoPing = value;
                if (this.disconnectOnNoPing)
                    this.SendHeartbeatFrequency = TimeSpan.FromSeconds(3);
                else
                    this.SendHeartbeatFrequency = TimeSpan.FromMinutes(5);
                this.pingTimer.Change(TimeSpan.Zero, this.SendHeartbeatFrequency);
            }
        }

        /// <summary>
        /// Passes straight through to the serializer given to the constructor.
        /// </summary>
        public bool UseProtobufSerializer
        {
            get { return serializer.UseProtobufSerializer; }
            set { serializer.UseProtobufSerializer = value; }
        }
        #endregion

        #region Socket Functions
        private void Socket_ConnectionAttempted(ISocket socket)
        {
            // On a successful connect both stamps are reset so the first tick neither disconnects
            // nor sees a stale idle time; a failed attempt stops the timer.
            if (socket.Connected)
            {                
                LastRx = DateTime.UtcNow;
                LastTx = DateTime.UtcNow;
                this.pingTimer.Change(TimeSpan.Zero, this.SendHeartbeatFrequency);
            }
            else
            {
                this.pingTimer.Change(-1, -1);
            }
        }

        private void Socket_DataReceived(ISocket socket)
        {
            LastRx = DateTime.UtcNow;
        }        

        /// <summary>
        /// Only this override updates LastTx; the class's own pings and payload sends call
        /// base.Send directly and leave it unchanged.
        /// </summary>
        public override void Send(Packet packet)
        {
            base.Send(packet);
            LastTx = DateTime.UtcNow;
        }        
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disconnects and unhooks the handlers before the base disposes. isDisposed is set
        /// afterwards, so a second call skips all of it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this.Disconnect();

                    // Dispose other stuff
                    this.OnPacketReceived -= new PacketReceivedHandler<Packet>(protocol_connection_MessageReceived);
                    this.Socket.ConnectionAttempted -= new OnAsyncSocketEventDel(Socket_ConnectionAttempted);

                    dispatcher.Dispose();
                }

                base.Dispose(disposing);
            }

            isDisposed = true;
        }

        private void CheckIfDisposed()
        {
            if (this.isDisposed) throw new ObjectDisposedException("CT_ProtocolClient");
        }
        #endregion

        #region Func
        /// <summary>
        /// Unlike the register methods, this does not check for disposal first.
        /// </summary>
        public bool UnregisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            return dispatcher.UnregisterObject(callback);
        }

        public void RegisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            CheckIfDisposed();
            dispatcher.RegisterObject(callback);
        }

        public void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool callAsync)
        {
            CheckIfDisposed();
            dispatcher.RegisterObject(callback, callAsync);
        }

        /// <summary>
        /// Order matters: a waiting SendAndWait is released before the dispatcher callbacks run.
        /// Throws ObjectDisposedException once the client is disposed.
        /// </summary>
        private void protocol_connection_MessageReceived(ObjectSocketClient<Packet> connection, Packet packet)
        {            
            CheckIfDisposed();

            LastRx = DateTime.UtcNow;
            this.SignalWaitEvent(packet);
            dispatcher.DispatchObject(this, packet);
        }

        private DateTime LastRx { get; set; }

        private DateTime LastTx { get; set; }

        private void SendPing()
        {
            // Pings always carry header id 0 instead of a counter value.
            var ping = new Packet(null, new PacketHeader(0, CT_BaseHeaderType.Ping));
            base.Send(ping);
        }

        /// <summary>
        /// Ids run 1, 2, … 0xFFFD, then 0, then 1 again, which gives 65534 distinct values; 0xFFFE
        /// and 0xFFFF are never produced. The lock keeps concurrent callers from getting the same
        /// id.
        /// </summary>
        private ushort GetHeaderId()
        {
            lock (this)
            {
                this.uidCounter = (ushort)((uidCounter + 1) % 0xFFFE);
                return this.uidCounter;
            }
        }

        private void TimerPing(object state)
        {
            if (this.isDisposed) return;
            if (this.Socket.Connected == false) return;

            // A negative difference means the clock moved backwards, so the stamp is reset to now.
            // A negative rxDiff never disconnects, and a negative txDiff still triggers a ping
            // below.
            TimeSpan rxDiff = DateTime.UtcNow.Subtract(this.LastRx);
            if (rxDiff.TotalMilliseconds < 0) this.LastRx = DateTime.UtcNow;
            TimeSpan txDiff = DateTime.UtcNow.Subtract(this.LastTx);
            if (txDiff.TotalMilliseconds < 0) LastTx = DateTime.UtcNow;

            // Check if we have exceed our recieve ping time.
            if (this.disconnectOnNoPing && rxDiff >= DisconnectIfNoRecv)
            {
                this.Disconnect();
                return;
            }

            if (txDiff.TotalMilliseconds < 0 || txDiff >= SendHeartbeatFrequency)
            {
                try
                {
                    this.SendPing();
                }
                catch (IOException ex)
                {
                    // The message is compared lower-cased. An IOException reading "socket closed."
                    // skips the exception log, and every IOException still gets a debug line.
                    switch (ex.Message.ToLower())
                    {
                        case "socket closed.":
                            break;
                        default:
                            Logger.Exception(ex);
                            break;
                    }                
                    Logger.Debug("IOException:" + ex.Message);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    Logger.Debug("CT_ProtocolClient.TimerPing() Exception:" + ex.Message);
                }
            }
        }

        public void Send(object packetPayload)
        {
            // Uses the serializer's own HeaderType and a fresh id, and sends no reply flag.
            base.Send(new Packet(packetPayload, new PacketHeader(this.GetHeaderId(), serializer.HeaderType)));
        }

        public void Send(object packetPayload, ushort headerId, bool isReply)
        {
            // Here the header type comes from the static serializer index instead, which throws
            // for any serializer type it does not list.
            CT_BaseHeaderType? serializerValue = ProtocolSerializerToHeaderValueIndex.GetHeaderValueForSerializer(this.Serializer.GetType());
            base.Send(new Packet(packetPayload, new PacketHeader(headerId, serializerValue.Value, isReply)));
        }

        private void SignalWaitEvent(Packet packet)
        {
            lock (waitEvents)
            {
                // Only packets flagged as replies whose id has a waiting entry are delivered. The
                // entry stays in the dictionary until its SendAndWait removes it.
                if (packet.Header.IsReply && waitEvents.ContainsKey(packet.Header.UniqueID))
                {
                    var waitEvent = waitEvents[packet.Header.UniqueID];
                    waitEvent.SetData(packet.Payload);
                }
            }
        }

        private void RemoveWaitEvent(ushort headerId)
        {
            lock (waitEvents)
            {
                if (waitEvents.ContainsKey(headerId))
                {
                    var waitEvent = waitEvents[headerId];
                    // Releasing the waiter with null before removal lets a thread still in Wait
                    // return at once instead of blocking until its timeout.
                    waitEvent.SetData(null);
                    waitEvents.Remove(headerId);
                }
            }
        }

        private WaitEvent AddWaitEvent(ushort id)
        {
            // An older entry under the same id, which can exist after the counter wraps, is
            // released with null and then replaced.
            this.RemoveWaitEvent(id);
            lock (waitEvents)
            {
                var result = new WaitEvent();
                this.waitEvents[id] = result;
                return result;
            }
        }

        public object SendAndWait(object payload, TimeSpan timeout)
        {
            // Returns the reply payload, or null on timeout. A reply whose payload is null looks
            // the same as a timeout. A zero timeout is allowed and only returns a reply that has
            // already arrived. Because the event is registered before the send, and the
            // AutoResetEvent stays set, a reply arriving before Wait is still picked up.
            if (timeout < TimeSpan.Zero) throw new ArgumentException("timeout must be positive and finite");

            var id = this.GetHeaderId();
            var waitEvent = this.AddWaitEvent(id);
            this.Send(payload, id, false);

            waitEvent.Wait(timeout);
            object returnData = waitEvent.Data;
            this.RemoveWaitEvent(id);

            return returnData;
        }
        #endregion
    }
}
