/*
 * Tracks emergency alerts and the emergency state for one client connection. The constructor
 * registers two message handlers on the connection. Received emergency messages are forwarded to
 * EmergencyReceived with the payload's user. State messages update a cached flag and raise
 * EmergencyStateChanged when the value differs. Setting EmergencyState sends a request and blocks
 * for the server's reply before updating the cache.
 */
using DrabeLio.Core.IO.MessageDispatcher;
using System;
using System.IO;
using DrabeLio.Core.Client.Managers;
using TurboVUi;
using eReply = TurboVUi.SERVER_REPLY;
using DrabeLio.Core.ApplicationModels.PacketStructure;

namespace DrabeLio.Core.Client.Managers 
{
    public class ClientEmergencyManager
    {
        #region Events
        /// <summary>
        /// Fires when an emergency is received.
        /// </summary>
        public event EmergencyReceivedHandler EmergencyReceived;

        /// <summary>
        /// Fires when the emergency state changes.
        /// </summary>
        public event EmergencyStateChangedHandler EmergencyStateChanged;
        #endregion

        #region Internal Properties
        private IConnectionManager Connection;
        #endregion

        #region Constructor
        public ClientEmergencyManager(IConnectionManager connection)
        {
            Connection = connection;
            RegisterObjectReceivedCallbacks();
        }
        #endregion

        private void RegisterObjectReceivedCallbacks()
        {
            // Handlers for emergency data.
            Connection.RegisterObject<EmergencyReceiveMsg>(RECV_EmergencyReceiveMsg);
            Connection.RegisterObject<EmergencyStateMsg>(RECV_EmergencyStateMsg);
        }

        private void RECV_EmergencyReceiveMsg(object connection, MessageReceivedArgs<EmergencyReceiveMsg> args)
        {
            // Notify listeners of the received emergency.
            if (EmergencyReceived != null)
                EmergencyReceived(args.Payload.user);
        }

        void RECV_EmergencyStateMsg(object connection, MessageReceivedArgs<EmergencyStateMsg> args)
        {
            // Comparing against the cached value suppresses repeat notifications. For example, if
            // the cache is false and a message says true, the cache is updated and the event
            // fires; a second true message does nothing.
            if (emergencyState != args.Payload.enabled)
            {
                emergencyState = args.Payload.enabled;

                if (EmergencyStateChanged != null)
                    EmergencyStateChanged(this, emergencyState);
            }
        }

        private bool emergencyState;

        /// <summary>
        /// Sets or returns the emergency state.
        /// </summary>
        public bool EmergencyState
        {
            get { return emergencyState; }
            set
            {
                var request = new EmergencyStateMsg(value);
                // The call blocks the setter's thread for up to 1.5 seconds while it waits for a
                // reply.
                object result = Connection.SendAndWait(request, TimeSpan.FromSeconds(1.5));
                var reply = result as ServerReplyMsg;
                // A missing reply, a reply of another type, or any code other than KEYERR_NONE
                // throws, and the cached state stays unchanged.
                if (reply == null || reply.reply != eReply.KEYERR_NONE)
                    throw new IOException("Initiating an emergency failed.");
                // Assigning here raises no event. A later state message with the same value then
                // matches the cache and fires nothing either.
                emergencyState = value;
                // The server will send back the emergency state anyway. See RECV_EmergencyStateMsg.
            }
        }
    }
}
