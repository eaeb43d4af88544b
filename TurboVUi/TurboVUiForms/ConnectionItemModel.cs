/*
 * Shows one gateway as a list row whose title, detail text, colours and icon follow the client
 * session's connection status. The constructor subscribes to status changes and replays the
 * current status once. connectionStatusChanged checks whether the active connection targets this
 * gateway, and SetUIState maps the result to display properties. A half-second timer reads the
 * same state field to cycle the connected image; Dispose unsubscribes and makes the timer stop on
 * its next tick.
 */
#region using
using System;
using ValneTia.Logging;
using TurboVUiAppController;
using DrabeLio.Core;
using Xamarin.Forms;
using DrabeLio.Core.Client.Managers;
#endregion
namespace TurboVUiForms
{
    public class ConnectionItemModel : ListViewItemModel, ISelectableListViewItem, IDisposable
    {
        #region public properties
        /// <summary>
        /// Set once in the constructor; its IP, Port and Alias are read on every status change.
        /// </summary>
        public Gateway Gateway { get; private set; }
        #endregion

        #region private variables
        /// <summary>
        /// Last state applied by SetUIState; the timer animates only while it is Connected.
        /// </summary>
        ConnectionState state;
        int imageAnimation;
        bool isDisposed;
        bool isVisible;
        #endregion

        #region constructor
        public ConnectionItemModel(Gateway gateway)
        {
            if (gateway == null)
                throw new ArgumentNullException("gateway");

            Gateway = gateway;

            isVisible = true;

            // Each tick that is connected and visible picks image number imageAnimation % 3 + 1,
            // so counters 1, 2, 3, 4 give connected2, connected3, connected1, connected2.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                if (state == ConnectionState.Connected)
                {
                    if (isVisible == true)
                    {
                        imageAnimation++;
                        var num = imageAnimation % 3 + 1;
                        var s = "connected" + num + ".png";
                        ImageSource = s;
                    }
                }
                return !isDisposed; //if true loop if false stop timer
            });
            TurboVUIClient.Instance.ClientController.Session.ConnectionStatusChanged += connectionStatusChanged;
            // Applies the current status at once, so the row is correct before any change event;
            // sender is null because the handler ignores it.
            connectionStatusChanged(null, TurboVUIClient.Instance.ClientController.Session.ConnectionStatus);
        }
        #endregion

        #region destructor
        ~ConnectionItemModel()
        {
            Dispose();
        }
        #endregion

        #region public functions
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            TurboVUIClient.Instance.ClientController.Session.ConnectionStatusChanged -= connectionStatusChanged;
            // Resetting to Idle stops the animation even before the timer sees isDisposed.
            state = ConnectionState.Idle;
            isDisposed = true;
        }
        public void SetVisibility(bool visible)
        {
            isVisible = visible;
        }
        #endregion

        #region private functions
        void connectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            try
            {
                var endpoint = TurboVUIClient.Instance.ConnectHost;

                // A match needs the host to equal Gateway.IP, compared by DNS name when the client
                // has one and by endpoint address otherwise, plus an equal port.
                bool found = false;
                if (endpoint != null)
                {
                    if (TurboVUIClient.Instance.ConnectHostDNSName != null)
                    {
                        if (TurboVUIClient.Instance.ConnectHostDNSName == Gateway.IP)
                            found = true;
                    }
                    else
                    {
                        if ((endpoint.Endpoint.Address.ToString() == Gateway.IP))
                            found = true;
                    }
                }

                // With no endpoint, found stays false and the short-circuit keeps endpoint from
                // being dereferenced. Statuses other than the three listed leave the display
                // unchanged.
                if (!found || endpoint.Endpoint.Port != Gateway.Port)
                    SetUIState(ConnectionState.Idle);
                else
                {
                    if (status == ClientConnectionStatus.Disconnected)
                        SetUIState(ConnectionState.Idle);
                    else if (status == ClientConnectionStatus.Connecting)
                        SetUIState(ConnectionState.Connecting);
                    else if (status == ClientConnectionStatus.LoggedIn)
                        SetUIState(ConnectionState.Connected);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported and logged instead of thrown, so the exception does not
                // reach whoever raised the event.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Logger.Debug("Timer.connectionStatusChanged() Exception:" + ex.Message);
            }
        }
        /// <summary>
        /// Stores the state for the timer and refreshes the title; Idle clears image and detail,
        /// and Connecting shows an activity indicator.
        /// </summary>
        void SetUIState(ConnectionState state)
        {
            this.state = state;
            Title = Gateway.Alias;
            if (state == ConnectionState.Idle)
            {
                Detail = "";
                IconMode = ImageLabelIconMode.Icon;
                ImageSource = null;
                BackgroundColor = Color.White;
                return;
            }
            if (state == ConnectionState.Connecting)
            {
                Detail = "Connecting...";
                DetailColor = Color.White;
                IconMode = ImageLabelIconMode.ActivityIndicator;
                BackgroundColor = Color.FromRgb(220, 220, 220);
                return;
            }
            if (state == ConnectionState.Connected)
            {
                Detail = "Connected";
                DetailColor = Color.White;
                IconMode = ImageLabelIconMode.Icon;
                BackgroundColor = Color.Red;
                BackgroundColor = Color.FromRgb(220, 220, 220);
            }
        }
        #endregion

        #region ISelectableListViewItem
        /// <summary>
        /// Always unselected, and assignments are ignored.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return false;
            }
            set { }
        }
        #endregion ISelectableListViewItem
    }
}
