using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace DrabeLio.Core.Client.Managers
{
    using TurboVUi;
    using Managers;
    using DrabeLio.Core.IO;
    using DrabeLio.Core.IO.MessageDispatcher;

    /// <summary>
    /// Common logic for tracking Radio display data sent to the client
    /// via the Dispatch Gateway.
    /// </summary>
    public class ClientRawDisplayManager
    {
        #region Constructor

        public ClientRawDisplayManager(IConnectionManager session)
        {
            // Checked before anything else because the constructor subscribes to the session's
            // events and registers its message callbacks at once.
            if (session == null) 
                throw new ArgumentNullException("session");

            // The display, indicator and gauge tables start empty rather than null, so readers
            // never see a null before the first message arrives.
            this.session = session;
            this.displayItems = new ReadOnlyCollection<RadioDisplayLineMsg>(new RadioDisplayLineMsg[0]);
            this.Indicators = new Dictionary<IndicatorIdType, bool>();
            this.Gauges = new Dictionary<IndicatorIdType, short>();

            this.session.ConnectionStatusChanged += session_ConnectionStatusChanged;
            
            this.RegisterObjectReceivedCallbacks();
        }

        private void session_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            // Any status other than LoggedIn clears the text, indicators and gauges, so stale
            // radio output is never shown after a drop. Both events fire even when everything was
            // already empty.
            if (status != ClientConnectionStatus.LoggedIn)
            {
                // Reset the display
                this.DisplayItems = new ReadOnlyCollection<RadioDisplayLineMsg>(new RadioDisplayLineMsg[0]);
                this.Indicators = new Dictionary<IndicatorIdType, bool>();
                this.Gauges = new Dictionary<IndicatorIdType, short>();

                // Trigger events
                OnDisplayTextChanged();
                OnDisplayIconsChanged();
            }
        }
        #endregion Constructor


        #region Public events

        /// <summary>
        /// Event that's fired when data in the radio display is changed.
        /// </summary>
        public event RawDisplayChangedHandler DisplayTextChanged;

        /// <summary>
        /// Event that's fired when data in the radio display is changed.
        /// </summary>
        public event RawDisplayChangedHandler DisplayIconsChanged;

        #endregion Public events

        #region Gateway object receive callbacks
        private void RegisterObjectReceivedCallbacks()
        {
            // Register for all RadioDisplayMsg notifications from the opened
            // connection.
            this.session.RegisterObject<RadioDisplay2Msg>(this.RECV_RadioDisplay2Msg, false);

            // Register for all IndicatorsUpdateMsg notifications from the opened
            // Connection.
            this.session.RegisterObject<IndicatorsUpdateMsgV2>(this.RECV_IndicatorsUpdateMsgV2, false);

            // Register for IndicatorGaugesUpdateMsg notifications from the opened
            // Connection.
            this.session.RegisterObject<IndicatorGaugesUpdateMsg>(this.RECV_IndicatorGaugesUpdateMsg, false);
        }


        /// <summary>
        /// Callback to handle all incoming RadioDisplay2Msg messages. Resposible
        /// for setting the member that text manipulation functions work against
        /// and firing the DisplayTextChanged event.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        private void RECV_RadioDisplay2Msg(Object connection, MessageReceivedArgs<RadioDisplay2Msg> args)
        {
            // A different line count alone means a change. The loop runs only when the counts
            // match and stops at the first differing line, so displayItems[i] stays in range.
            // Example: 4 stored lines against 4 incoming lines whose third differs stops at i = 2.
            // One read of DisplayItems, so a reset on another thread cannot shrink it mid-loop.
            var displayItems = this.DisplayItems;
            bool updateDisplayFlag = displayItems.Count != args.Payload.lines.Count();
            for (int i = 0; i < args.Payload.lines.Count() && updateDisplayFlag == false; i++)
            {
                updateDisplayFlag = !displayItems[i].Equals(args.Payload.lines[i]);
            }

            // Don't send unecessary updates
            if (updateDisplayFlag)
            {
                // Store the results.
                this.DisplayItems = new ReadOnlyCollection<RadioDisplayLineMsg>(args.Payload.lines);
                // Trigger the event.
                OnDisplayTextChanged();
            }
        }

        /// <summary>
        /// Callback to handle all inbound IndicatorsUpdateMsg messages. Responsible for setting the
        /// indicators member so the manager object can evaluate LEDs.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        private void RECV_IndicatorsUpdateMsgV2(Object connection, MessageReceivedArgs<IndicatorsUpdateMsgV2> args)
        {
            IndicatorsUpdateMsgV2 message = args.Payload;

            // Process each of the values in the set.
            foreach (IndicatorUpdateMsgV2 ind in message.Indicators)
            {
                // Updates merge into the current table. IDs missing from the message keep their
                // last state, and a repeated ID ends with its last value in the message. The lock
                // matches the one the getters and the reset take.
                lock (this) { this.indicators[ind.IndicatorId] = ind.IndicatorState; }
            }

            // Trigger the event that we've got new data.
            OnDisplayIconsChanged();
        }

        /// <summary>
        /// Callback to handle all inbound IndicatorGaugesUpdateMsg messages. Responsible for setting
        /// the synthetic gauges member so values can be pulled as needed.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        private void RECV_IndicatorGaugesUpdateMsg(Object connection, MessageReceivedArgs<IndicatorGaugesUpdateMsg> args)
        {
            IndicatorGaugesUpdateMsg message = args.Payload;

            // Process each of the IndicatorGaugeModels
            foreach (IndicatorGaugeUpdateMsg gauge in message.IndicatorGauges)
            {
                // Same merge rule as indicators: absent IDs keep their last value, and a repeated
                // ID takes its last value in the message.
                lock (this) { this.gauges[gauge.IndicatorId] = gauge.IndicatorValue; }
            }

            // Trigger the event that we've got new data.
            OnDisplayIconsChanged();
        }
        #endregion Gateway object receive callbacks

        #region Protected Methods
        /// <summary>
        /// Wrapper mehtod for firing the DisplayTextChanged event.
        /// </summary>
        protected void OnDisplayTextChanged()
        {
            if (this.DisplayTextChanged != null)
                this.DisplayTextChanged(this);
        }

        /// <summary>
        /// Wrapper method for firing the DisplayIconsChanged event.
        /// </summary>
        protected void OnDisplayIconsChanged()
        {
            if (this.DisplayIconsChanged != null)
                this.DisplayIconsChanged(this);
        }
        #endregion Protected Methods

        #region Private Properties

        private readonly IConnectionManager session;

        private System.Collections.ObjectModel.ReadOnlyCollection<RadioDisplayLineMsg> displayItems;
        private Dictionary<IndicatorIdType, bool> indicators;
        private Dictionary<IndicatorIdType, short> gauges;

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Readonly collection of text items received from the radio display.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<RadioDisplayLineMsg> DisplayItems
        {
            // Returns a fresh read-only wrapper over the stored list. The list itself is only ever
            // replaced here, never edited.
            get { lock (this) { return new System.Collections.ObjectModel.ReadOnlyCollection<RadioDisplayLineMsg>(this.displayItems); } }
            private set { lock (this) { this.displayItems = value; } }
        }

        /// <summary>
        /// Lookup table for indicator states.
        /// </summary>
        public Dictionary<IndicatorIdType, bool> Indicators
        {
            // Callers get a copy taken under the lock, so they can enumerate it while callbacks
            // keep writing. Changes made to the copy never reach the manager.
            get { lock (this) { return new Dictionary<IndicatorIdType, bool>(this.indicators); } }
            private set { lock (this) { this.indicators = value; } }
        }

        /// <summary>
        /// Contains all data points recieved by the Gateway in the most recent IndicatorGaugeInfoModel.
        /// These values should be computed for the icons at time of render.
        /// </summary>
        public Dictionary<IndicatorIdType, short> Gauges
        {
            // Copy taken under the lock, like Indicators, so edits to the result do not affect
            // stored gauges.
            get { lock (this) { return new Dictionary<IndicatorIdType, short>(this.gauges); } }
            private set { lock (this) { this.gauges = value; } }
        }
        #endregion Public Properties
    }
}
