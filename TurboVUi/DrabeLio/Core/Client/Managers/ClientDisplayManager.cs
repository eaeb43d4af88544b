using System;
using System.Linq;
using TurboVUi;
using DrabeLio.Core;

namespace DrabeLio.Core.Client.Managers
{
    /// <summary>
    /// Manages current display stuff for the GUI.
    /// </summary>
    public class ClientDisplayManager
    {
        #region Variables

        public event ClientDisplayChangedHandler DisplayChanged;
        #endregion

        #region Properties / Functions

        #region DICS Properties
        /// <summary>
        /// Name of the current channel.
        /// </summary>
        public string ChannelName { get; private set; }

        /// <summary>
        /// Name of the lefthand user.
        /// </summary>
        public string LeftUserName { get; private set; }

        /// <summary>
        /// Name of the righthand user.
        /// </summary>
        public string RightUserName { get; private set; }

        /// <summary>
        /// If true, the LeftUserName represents a call group name.
        /// </summary>
        public bool LeftUserIsGroup { get; private set; }

        /// <summary>
        /// If true, the RightUserName represents a call group name.
        /// </summary>
        public bool RightUserIsGroup { get; private set; }

        /// <summary>
        /// If true, represents an intercom call.
        /// </summary>
        public bool IsIntercom { get; private set; }

        /// <summary>
        /// Defines the direction the indicator is pointing in.
        /// If none, no lit LEDs should be show.
        /// </summary>
        public DirectionIndicatorType DirectionIndicator { get; private set; }

        /// <summary>
        /// Represents a local transmission on push.
        /// </summary>
        public bool IsSending { get; private set; }

        /// <summary>
        /// Represents a receive of any type.
        /// </summary>
        public bool IsReceiving { get; private set; }

        /// <summary>
        /// Represents a hang time.
        /// </summary>
        public bool IsInHang { get; private set; }

        /// <summary>
        /// Internal value for CallStatus.
        /// </summary>
        private CallStatus callStatus;

        /// <summary>
        /// Setting this recomputes the three flags. At most one is true, and Idle clears all three.
        /// </summary>
        public CallStatus CallStatus
        {
            get { return callStatus; }
            set
            {
                callStatus = value;

                // Set new flags.
                IsSending = callStatus == CallStatus.Transmitting;
                IsReceiving = callStatus == CallStatus.Receiving;
                IsInHang = callStatus == CallStatus.HangTime;
            }
        }
        #endregion
        #endregion

        #region Managers
        private readonly IClientChannelManager channelManager;
        private readonly IClientCallManager callManager;
        private readonly IConnectionManager connectionManager;
        #endregion


        public enum DirectionIndicatorType : int
        {
            /// <summary>
            /// None means no lit LEDs. The left and right values name the side the arrow points to.
            /// </summary>
            ToLeftUser = 0, ToRightUser = 1, None = 2
        }

        #region Constructors
        /// <summary>
        /// Creates a new ClientDisplayManager.
        /// </summary>
        /// <param name="connectionManager">Radio gateway connection.</param>
        /// <param name="channelManager">Channel manager.</param>
        /// <param name="callManager">Call manager.</param>
        public ClientDisplayManager(IConnectionManager connectionManager, IClientChannelManager channelManager, IClientCallManager callManager)
        {
            if (channelManager == null) throw new ArgumentNullException("channelManager");
            if (callManager == null) throw new ArgumentNullException("callManager");
            if (connectionManager == null) throw new ArgumentNullException("connectionManager");

            this.connectionManager = connectionManager;
            this.channelManager = channelManager; this.callManager = callManager;

            // Default.
            ClearDisplay();

            // Register events.
            this.connectionManager.ConnectionStatusChanged += connectionManager_ConnectionStatusChanged;
            this.channelManager.ChannelChanged += channelManager_CurrentChannelChanged;
            this.channelManager.ZoneChannelUpdate += channelManager_ZoneChannelUpdate;
            this.callManager.CallStatusChanged += callManager_CallStatusChanged;
        }

        /// <summary>
        /// Reads the resolved channel. With ClientChannelManager, an unknown ID gives
        /// NullZoneChannel's placeholder name rather than a null Channel.
        /// </summary>
        void channelManager_ZoneChannelUpdate(IClientChannelManager manager)
        {
            // Update the channel.
            ChannelName = channelManager.CurrentZoneChannel.Channel.name;

            // Fire the display changed event.
            OnDisplayChanged();
        }
        #endregion

        #region Event Handlers
        private ClientConnectionStatus? lastStatus = null;

        /// <summary>
        /// ClientConnectionManager raises this on every assignment, including repeats. Only an
        /// actual change clears the display.
        /// </summary>
        void connectionManager_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            if (lastStatus == null || lastStatus.Value != status)
            {
                // Update
                lastStatus = status;

                // Create and clear display.
                this.ClearDisplay();

                // Fire event.
                OnDisplayChanged();
            }
        }

        /// <summary>
        /// Resets only the call parties and the arrow. ChannelName and the call status flags are
        /// kept.
        /// </summary>
        private void ClearDisplay()
        {
            DirectionIndicator = DirectionIndicatorType.None;
            LeftUserName = "";
            RightUserName = "";
            LeftUserIsGroup = false;
            RightUserIsGroup = false;
        }

        void channelManager_CurrentChannelChanged(IClientChannelManager manager)
        {
            // Update the channel.
            ChannelName = channelManager.CurrentZoneChannel.Channel.name;

            // Fire the display changed event.
            OnDisplayChanged();
        }

        void callManager_CallStatusChanged(IClientCallManager manager, User fromUser, User toUser, CallStatus type)
        {
            // Check whether the call comes from the current user.
            var fromMe = fromUser.Equals(connectionManager.CurrentUser);
            // Equals alone is not enough; the ids must also match for the call to count as ours.
            if (fromMe && fromUser.id != connectionManager.CurrentUser.id) fromMe = false;


            // A transmission that isn't ours is a receive.
            if (!fromMe && type == CallStatus.Transmitting) type = CallStatus.Receiving;

            // if its sending
            if (type == CallStatus.Transmitting)
            {
                // Arrow pointing to right user.
                DirectionIndicator = DirectionIndicatorType.ToRightUser;

                // You
                LeftUserName = "You";
                LeftUserIsGroup = false;

                // Tx User
                RightUserName = toUser.ToDisplayString();
                RightUserIsGroup = toUser.isGroup;
            }
            else if (type == CallStatus.Receiving)
            {
                // Arrow pointing to left user.
                DirectionIndicator = DirectionIndicatorType.ToLeftUser;

                // Rx User
                LeftUserName = toUser.ToDisplayString();
                LeftUserIsGroup = toUser.isGroup;

                // Tx User
                RightUserName = fromUser.ToDisplayString();
                RightUserIsGroup = fromUser.isGroup;
            }
            else if (type == CallStatus.Idle)
            {
                // Clear.
                ClearDisplay();
            }
            else if (type == CallStatus.HangTime)
            {
                // Show the radio side of the call during hang time.
                var modUser = fromUser.isMototrboRadio ? fromUser : toUser;

                // Tx User
                RightUserName = modUser.ToDisplayString();
                RightUserIsGroup = modUser.isGroup;
            }
            else
            {
                // Any other status throws back into whoever raised CallStatusChanged, and the
                // display is not updated.
                throw new Exception("Invalid CallStatus type.");
            }

            // Save type.
            this.CallStatus = type;

            // Notify of change.
            OnDisplayChanged();
        }
        #endregion

        #region Events
        /// <summary>
        /// Fires the DisplayChanged event.
        /// </summary>
        protected void OnDisplayChanged()
        {
            if (DisplayChanged != null)
                DisplayChanged(this);
        }
        #endregion
    }
}
