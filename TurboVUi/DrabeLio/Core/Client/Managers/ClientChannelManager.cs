using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using ValneTia.Logging;
using DrabeLio.Core.IO.MessageDispatcher;



namespace DrabeLio.Core.Client.Managers
{
    /// <summary>
    /// Keeps the zone list and the current zone/channel ID in step with gateway messages. The zones
    /// list is also the lock that guards both.
    /// </summary>
    public class ClientChannelManager : IDisposable, IClientChannelManager
    {
        #region Internal Variables
        private bool isDisposed = false;
        /// <summary>
        /// Only IDs are stored. CurrentZoneChannel resolves them against the zone list on every
        /// read, so an ID that arrives before its zone list resolves once the list comes in.
        /// </summary>
        private ZoneChannelId currentZoneChannel;

        /// <summary>
        /// Connection.
        /// </summary>
        private readonly IConnectionManager session;

        /// <summary>
        /// List of all available zones.
        /// </summary>
        private readonly List<TurboVUi.Zone> zones;

        /// <summary>
        /// A native channel zone object representing an uninitialized object.
        /// </summary>
        public readonly ZoneChannel NullZoneChannel = new ZoneChannel(new TurboVUi.Zone { name = "Zone Unavailable" }, new TurboVUi.Channel { name = "Channel Name Unknown" });

        /// <summary>
        /// A native object representing an uninitialized ID.
        /// </summary>
        private readonly ZoneChannelId NullId = new ZoneChannelId(0, 0);
        #endregion

        #region Events
        /// <summary>
        /// Fires when a user's current channel changes.
        /// </summary>
        public event ChannelChangedHandler ChannelChanged;

        /// <summary>
        /// Fires when the user's available zones/channels changed.
        /// </summary>
        public event ZoneChannelUpdateHandler ZoneChannelUpdate;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new ClientChannelManager.
        /// </summary>
        /// <param name="session">Connection the manager resides under.</param>
        public ClientChannelManager(IConnectionManager session)
        {
            if (session == null) throw new ArgumentNullException("session");
            // The session must stay alive for this object's lifetime, because handlers are
            // registered on it right away.
            this.session = session; zones = new List<TurboVUi.Zone>();

            // Set a blank channel
            this.CurrentZoneChannelId = NullId;

            // Register events
            RegisterEvents();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// List of all available zones.
        /// </summary>
        public ReadOnlyCollection<TurboVUi.Zone> Zones
        {
            get
            {
                // Returns a snapshot copy, so callers can enumerate it while a handler replaces
                // the list on another thread.
                lock (zones)
                    return new ReadOnlyCollection<TurboVUi.Zone>(zones.ToArray());
            }
        }
        #endregion

        #region Internal Properties
        /// <summary>
        /// Current zone and channel ID.
        /// </summary>
        private ZoneChannelId CurrentZoneChannelId
        {
            get { return currentZoneChannel; }
            // Assigned under the zones lock so a reader in CurrentZoneChannel sees the ID and the
            // list as one consistent pair.
            set { lock (zones) currentZoneChannel = value; }
        }
        #endregion

        #region Public Properties / Functions
        /// <summary>
        /// Current zone and channel.
        /// </summary>
        public ZoneChannel CurrentZoneChannel
        {
            get
            {
                lock (zones)
                {
                    // Get the ID as well as the zone in one lock.
                    var id = CurrentZoneChannelId;

                    // Get the zone object.
                    var zone = zones.FirstOrDefault(s => s.id == id.ZoneId);
                    // An ID missing from the list, including the 0/0 reset value, falls through to
                    // NullZoneChannel, so callers never get null here.
                    if (zone != null)
                    {
                        // Found zone.
                        var channel = zone.channels.FirstOrDefault(s => s.id == id.ChannelId);
                        if (channel != null)
                        {
                            // Found channel.
                            return new ZoneChannel(zone, channel);
                        }
                    }
                }

                // Not found, return NULL.
                return NullZoneChannel;
            }
        }

        /// <summary>
        /// Fires the ChannelChanged event.
        /// </summary>
        protected void OnChannelChanged()
        {
            // Handlers get only the manager and must read CurrentZoneChannel themselves for the
            // new value.
            if (ChannelChanged != null)
                ChannelChanged(this);
        }

        /// <summary>
        /// Attempts to set the user's channel.
        /// </summary>
        /// <param name="zone">Zone to set.</param>
        /// <param name="channel">Channel to set.</param>
        /// <exception cref="InvalidOperationException">Not logged into the radio.</exception>
        public void SetChannel(TurboVUi.Zone zone, TurboVUi.Channel channel)
        {
            if (zone == null) throw new ArgumentNullException("zone");
            if (channel == null) throw new ArgumentNullException("channel");
            // Zone is passed first here, but the message built in the ID overload takes channel
            // first. The current channel is not changed by sending; it changes only when a
            // ChannelZoneStateMsg is received.
            SetChannel(zone.id, channel.id);
        }

        /// <summary>
        /// Attempts to set the user's channel.
        /// </summary>
        /// <param name="zone">Zone ID to set.</param>
        /// <param name="channel">Channel ID to set.</param>
        /// <exception cref="InvalidOperationException">Not logged into the radio.</exception>
        public void SetChannel(ushort zone, ushort channel)
        {
            // Create and send the packet
            var channelSetPacket = new TurboVUi.ChannelZoneStateMsg(channel, zone);

            // Send the packet.
            session.Send(channelSetPacket);
        }
        #endregion

        #region RegisterStuff
        private void RegisterEvents()
        {
            session.ConnectionStatusChanged += session_ConnectionStatusChanged;
            session.RegisterObject<TurboVUi.ChannelZoneStateMsg>(session_ChannelZoneState, false);
            session.RegisterObject<TurboVUi.ChannelZoneNameUpdateMsg>(session_ChannelZoneNameUpdate, false);
            session.RegisterObject<TurboVUi.CallStatusChangeMsg>(session_CallStatusChangedMsg, false);
        }

        private void session_CallStatusChangedMsg(object connection, MessageReceivedArgs<TurboVUi.CallStatusChangeMsg> args)
        {
        }

        /// <summary>
        /// Must mirror RegisterEvents one for one; any handler left registered would keep changing
        /// a disposed manager.
        /// </summary>
        private void UnregisterEvents()
        {
            session.ConnectionStatusChanged -= session_ConnectionStatusChanged;
            session.UnregisterObject<TurboVUi.ChannelZoneStateMsg>(session_ChannelZoneState);
            session.UnregisterObject<TurboVUi.ChannelZoneNameUpdateMsg>(session_ChannelZoneNameUpdate);
            session.UnregisterObject<TurboVUi.CallStatusChangeMsg>(session_CallStatusChangedMsg);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Any status change, including reaching LoggedIn, wipes the zones and the current channel.
        /// They are filled again only by later zone and channel messages.
        /// </summary>
        private void session_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            lock (zones)
            {
                // Clear.
                zones.Clear();
                CurrentZoneChannelId = NullId;
            }

            // Fire events.
            OnChannelChanged();
            OnZoneChannelUpdate();
        }

        private void session_ChannelZoneState(object connection, MessageReceivedArgs<TurboVUi.ChannelZoneStateMsg> args)
        {
            var chanMsg = args.Payload;

            // Update current zone/chan.
            CurrentZoneChannelId = new ZoneChannelId(chanMsg.zone, chanMsg.chan);

            // Fire event.
            OnChannelChanged();
        }

        private void session_ChannelZoneNameUpdate(object connection, MessageReceivedArgs<TurboVUi.ChannelZoneNameUpdateMsg> args)
        {
            lock (zones)
            {
                // The payload replaces the whole list rather than being merged into it.
                zones.Clear();
                zones.AddRange(args.Payload.zones);
            }

            // Fire event.
            OnZoneChannelUpdate();
            // ChannelChanged fires too, because the unchanged current ID may now resolve to a
            // different zone, channel or name.
            OnChannelChanged();
        }

        protected void OnZoneChannelUpdate()
        {
            if (ZoneChannelUpdate != null)
                ZoneChannelUpdate(this);
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Calls after the first do nothing.
            if (!isDisposed)
            {
                // Handlers are removed before clearing, so no incoming message can refill the list
                // afterwards. Unlike a status change, disposing fires no events.
                UnregisterEvents();

                lock (zones)
                {
                    CurrentZoneChannelId = NullId;
                    zones.Clear();
                }

                isDisposed = true;
            }
        }
        #endregion
    }

    #region Supporting Objects
    /// <summary>
    /// A lightweight object to represent a zone and channel ID.
    /// </summary>
    public class ZoneChannelId
    {
        /// <summary>
        /// Immutable. Updates replace the whole instance, so a reader never sees the zone from one
        /// update paired with the channel from another.
        /// </summary>
        public ushort ZoneId { get; private set; }
        public ushort ChannelId { get; private set; }

        public ZoneChannelId(ushort zone, ushort channel)
        {
            this.ZoneId = zone;
            this.ChannelId = channel;
        }
    }

    /// <summary>
    /// A lightweight object to pair zones with channels.
    /// </summary>
    public class ZoneChannel
    {
        public TurboVUi.Zone Zone { get; private set; }
        public TurboVUi.Channel Channel { get; private set; }

        public ZoneChannel(TurboVUi.Zone zone, TurboVUi.Channel channel)
        {
            Zone = zone;
            Channel = channel;
        }

        /// <summary>
        /// Equal only when both Zone and Channel compare equal by their own Equals. NullZoneChannel
        /// is never equal to a resolved pair unless the zone and channel objects themselves compare
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = true;

            var compareZoneChannel = obj as ZoneChannel;
            if (compareZoneChannel == null)
                result = false;
            else
            {
                if (!compareZoneChannel.Zone.Equals(Zone))
                    result = false;

                if (!compareZoneChannel.Channel.Equals(Channel))
                    result = false;
            }

            return result;
        }
    }
    #endregion
}
