/*
 * Server-side packet connection that adds pings and request/reply waits to the object socket
 * connection. Outgoing header types come from the static serializer index for the connection's
 * serializer, and ids come from a wrapping counter. SendAndWait parks a WaitEvent under an id
 * before sending. The MessageReceived handler completes it when a packet flagged as a reply with
 * that id arrives, and the entry is removed after the wait. The two timing properties are only
 * stored here.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ValneTia.IO.Sockets;
using ValneTia.IO.Sockets.ObjectSockets;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Logging;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    /// <summary>
    /// Subclass of ObjectSocketConnection where the object is a packet,
    /// adding ping transmission and waiting for replies.
    /// </summary>
    public class CT_ProtocolConnection : ObjectSocketConnection<Packet>, ICT_ProtocolConnection
    {
        #region Variables
        private bool isDisposed = false; // To detect redundant calls
        /// <summary>
        /// Pending waits by header id; every access locks the dictionary itself.
        /// </summary>
        private Dictionary<ushort, WaitEvent> waitEvents = new Dictionary<ushort, WaitEvent>();
        private ushort uidCounter = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults are a 10 s receive timeout and a 3 s ping rate.
        /// </summary>
        public CT_ProtocolConnection(ISocket asyncSocket)            
            : this(asyncSocket, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(3))
        {

        }

        public CT_ProtocolConnection(ISocket asyncSocket, TimeSpan DisconnectIfNoRecv, TimeSpan TransmitPingRate) 
            : base(asyncSocket)
        {
            this.DisconnectIfNoRecv = DisconnectIfNoRecv;
            this.TransmitPingRate = TransmitPingRate;
            this.MessageReceived += new MessageReceivedHandler<Packet>(ValneTiaSocket_MessageReceived);
        }
        #endregion

        #region Properties
        public TimeSpan DisconnectIfNoRecv { get; set; }
        public TimeSpan TransmitPingRate { get; set; }        
        #endregion

        #region Send functions
        public void SendPing()
        {
            // Unlike the client's ping, this one takes a fresh id from the counter.
            var ping = new Packet(null, new PacketHeader(this.GetHeaderId(), CT_BaseHeaderType.Ping));
            base.Send(ping);
        }

        public void Send(object packetPayload)
        {
            // Throws from the index if the serializer type is not listed there; the only listed
            // type is CT_ProtocolV3.
            CT_BaseHeaderType? serializerValue = ProtocolSerializerToHeaderValueIndex.GetHeaderValueForSerializer(this.SocketSerializer.GetType());
            base.Send(new Packet(packetPayload, new PacketHeader(this.GetHeaderId(), serializerValue.Value)));
        }
        
        public void Send(object packetPayload, ushort headerId, bool isReply)
        {
            CT_BaseHeaderType? serializerValue = ProtocolSerializerToHeaderValueIndex.GetHeaderValueForSerializer(this.SocketSerializer.GetType());
            base.Send(new Packet(packetPayload, new PacketHeader(headerId, serializerValue.Value, isReply)));
        }
        #endregion

        #region SendAndWait functions
        /// <summary>
        /// First clears any stale entry on the new id, then registers the event, sends and waits.
        /// It returns the reply payload, or null on timeout, and removes the entry either way.
        /// </summary>
        public object SendAndWait(object packetPayload, TimeSpan timeout)
        {
            CT_BaseHeaderType? serializerValue = ProtocolSerializerToHeaderValueIndex.GetHeaderValueForSerializer(this.SocketSerializer.GetType());

            ushort id = GetHeaderId();
            RemoveWaitEvent(id);
            var waitEvent = new WaitEvent();
            lock (waitEvents) this.waitEvents[id] = waitEvent;
            
            this.Send(packetPayload, id, false);            
            waitEvent.Wait(timeout);
            object returnData = waitEvent.Data;
            this.RemoveWaitEvent(id);            
            return returnData;
        }

        /// <summary>
        /// Send a message along with a timeout object to wait on using the waitevent object and return the result or null.
        /// </summary>
        /// <param name="packetPayload">The packet payload.</param>
        /// <param name="headerId">The header id.</param>
        /// <param name="isReply">if set to <c>true</c> [is reply].</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public object SendAndWait(object packetPayload, ushort headerId, bool isReply, TimeSpan timeout)
        {
            // The caller supplies the id here. Any existing waiter on that id is released with
            // null and replaced before the send.
            RemoveWaitEvent(headerId);
            var waitEvent = new WaitEvent();
            lock (waitEvents) this.waitEvents[headerId] = waitEvent;
            this.Send(packetPayload, headerId, isReply);
            waitEvent.Wait(timeout);
            object returnData = waitEvent.Data;
            this.RemoveWaitEvent(headerId);
            return returnData;
        }

        /// <summary>
        /// Ids run 1 … 0xFFFD, then 0, then 1 again; 0xFFFE and 0xFFFF are never produced. The lock
        /// keeps concurrent callers from getting the same id.
        /// </summary>
        private ushort GetHeaderId()
        {
            lock (this)
            {
                this.uidCounter = (ushort)((uidCounter + 1) % 0xFFFE);
                return this.uidCounter;
            }
        }

        private void RemoveWaitEvent(ushort headerId)
        {
            lock (waitEvents)
            {
                if (waitEvents.ContainsKey(headerId))
                {
                    var waitEvent = waitEvents[headerId];
                    // Setting null first lets a thread still blocked in Wait return at once
                    // instead of waiting out its timeout.
                    waitEvent.SetData(null);
                    waitEvents.Remove(headerId);
                }
            }
        }
        #endregion

        private void ValneTiaSocket_MessageReceived(IObjectSocketConnection<Packet> connection, Packet packet)
        {            
            lock (waitEvents)
            {
                // Only packets flagged as replies are matched. The payload is stored and the event
                // set, and removing the entry is left to the waiting call.
                if (packet.Header.IsReply && waitEvents.ContainsKey(packet.Header.UniqueID))
                {
                    var waitEvent = waitEvents[packet.Header.UniqueID];
                    waitEvent.SetData(packet.Payload);                    
                }
            }    
        }

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Unhooks the reply handler before the base disposes.
                    this.MessageReceived -= new MessageReceivedHandler<Packet>(ValneTiaSocket_MessageReceived);
                }

                base.Dispose(disposing);
            }

            isDisposed = true;
        }
        #endregion
    }
}
