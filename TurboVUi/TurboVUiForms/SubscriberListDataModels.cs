/*
 * Builds the subscriber list shown in the Xamarin.Forms UI: one row model per known user, with its
 * title, status icon and context-menu flag, kept in an ordered collection. SubscriberList
 * subscribes to the client's status, session and playback events and seeds itself from the current
 * statuses. Status updates and removals are passed to the main thread, where they add, update or
 * remove rows. Each SubscriberItemModel also listens to the shared call manager. Any change to
 * call status, playback, radio check or availability goes through UpdateUI, which picks the icon
 * and starts or stops blinking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DrabeLio.Core.Client.Managers;
using TurboVUiAppController;
using Xamarin.Forms;

namespace TurboVUiForms
{
    /// <summary>
    /// One list row for a single user. It picks its icon from call state, replay and radio-check
    /// flags, and the latest availability status, and it subscribes to call events, so it must be
    /// disposed when dropped from the list.
    /// </summary>
    public class SubscriberItemModel : ListViewItemModel, ISelectableListViewItem, IDisposable
    {
        private const String availableImg = "radio_user_available.png";
        private const String unavailableImg = "radio_user_unavailable2.png";
        private const String phoneavailableImg = "phone_user_available.png";
        private const String phoneunavailableImg = "phone_user_unavailable.png";
        private const String PCavailableImg = "desktop_user_available.png";
        private const String PCunavailableImg = "desktop_user_unavailable.png";
        private const String groupImg = "radio_group2.png";
        private const String txImg = "mic.png";
        private const String rxImg = "speaker.png";
        private const String replayImg = "record.png";
        private const String radioCheckImg = "radiocheck.png";
        private readonly TurboVUi.User user;
        private TurboVUi.UserAvailabilityStructV2 currentStatus;
        private TurboVUIClient client;
        private SubscriberCallStatus callStatus;
        private String blinkingImg = "";
        private bool blinkState;
        private bool isPlayingRecording;
        private bool isCheckingRadio;
        /// <summary>
        /// Drives the icon blinking: each time it elapses, BlinkTimerElapsed toggles the image.
        /// SetImage starts or stops it.
        /// </summary>
        private Timer timer = new Timer(TimeSpan.FromMilliseconds(300));

        ~SubscriberItemModel()
        {
            Dispose();
        }

        /// <summary>
        /// The call manager is shared by all rows, so unsubscribing is needed here. Without it the
        /// manager keeps this row reachable and keeps updating an icon that is no longer shown.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            if (client != null)
            {
                client.ClientController.Calls.CallStatusChanged -= CallStatusChange;
            }
            timer.Dispose();
        }

        /// <summary>
        /// A null client is accepted: the row then gets no call events and CallId is null. The
        /// context-menu icon is shown for unknown users and groups, and for radios and clients
        /// unless the user is the all-call target. Any other user gets no icon.
        /// </summary>
        public SubscriberItemModel(TurboVUi.User user, TurboVUIClient client)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            this.client = client;
            if (client != null)
            {
                client.ClientController.Calls.CallStatusChanged += CallStatusChange;
            }

            if (user.IsUnknown || user.isGroup)
            {
                this.ShowContextMenuIcon = true;
            }
            else
            {
                if (user.isMototrboRadio || user.isClient)
                {
                    if (!user.IsAllCall())
                    {
                        this.ShowContextMenuIcon = true;
                    }
                    else
                    {
                        this.ShowContextMenuIcon = false;
                    }
                }
                else
                {
                    this.ShowContextMenuIcon = false;
                }
            }
            this.user = user;
            // The user field must be set before UpdateUI, which reads user for the title and image
            // choice.
            timer.OnElapsed += BlinkTimerElapsed;
            UpdateUI();
        }

        /// <summary>
        /// SetImage leaves blinkState true, so the first tick reassigns the image that is already
        /// showing and the second tick clears it. With the 300 ms timer, the icon stays visible for
        /// about two intervals and then switches every interval.
        /// </summary>
        private void BlinkTimerElapsed()
        {
            if (blinkState)
            {
                ImageSource = blinkingImg;
            }
            else
            {
                ImageSource = null;
            }
            blinkState = !blinkState;
        }

        public bool IsPlayingRecording
        {
            get => isPlayingRecording;
            set
            {
                isPlayingRecording = value;
                UpdateUI();
            }
        }

        public bool IsCheckingRadio
        {
            get => isCheckingRadio;
            set
            {
                isCheckingRadio = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Every row receives every call event. An event that does not involve this user as target
        /// (transmit) or source (receive) resets the row to Idle. For example, a row in Receiving
        /// goes to Idle when a later event reports transmitting to another user. UpdateUI runs only
        /// when the state actually changes.
        /// </summary>
        private void CallStatusChange(IClientCallManager manager, TurboVUi.User fromUser, TurboVUi.User toUser, CallStatus status)
        {
            SubscriberCallStatus oldStatus = callStatus;
            if (status == CallStatus.Transmitting && user.IsEqualTo(toUser))
            {
                callStatus = SubscriberCallStatus.Transmitting;
            }
            else if (status == CallStatus.Receiving && user.IsEqualTo(fromUser))
            {
                callStatus = SubscriberCallStatus.Receiving;
            }
            else
            {
                callStatus = SubscriberCallStatus.Idle;
            }

            if (oldStatus != callStatus)
            {
                UpdateUI();
            }
        }

        public TurboVUi.User User => user;

        /// <summary>
        /// The new value is stored only when there was no status before or its status code differs.
        /// An update carrying the same code keeps the earlier object and does not redraw.
        /// </summary>
        public TurboVUi.UserAvailabilityStructV2 Status
        {
            get => this.currentStatus;
            set
            {
                if (value == null)
                {
                    throw new Exception("Status can not be null");
                }
                // Users are matched with Equals, the same test SubscriberList uses to find a row
                // for an incoming message.
                if (!value.user.Equals(this.user))
                {
                    throw new Exception("Updated user status with the wrong user.");
                }
                if (this.currentStatus == null || this.currentStatus.status != value.status)
                {
                    this.currentStatus = value;
                    this.UpdateUI();
                }
            }
        }
        /// <summary>
        /// blinkingImg keeps the image so the timer can restore it after clearing ImageSource. A
        /// non-blinking image stops the timer, so a stale blink cannot overwrite it.
        /// </summary>
        private void SetImage(String image, bool blink)
        {
            ImageSource = image;
            blinkingImg = image;
            blinkState = true;
            if(blink)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Checks run in fixed priority: receiving, transmitting, replay, radio check, then
        /// availability. The first match returns, so a row receiving audio shows the speaker even
        /// while its replay flag is set.
        /// </summary>
        private void UpdateUI()
        {
            Title = user.ToDisplayString();
            if (callStatus == SubscriberCallStatus.Receiving)
            {
                SetImage(rxImg, true);
                return;
            }
            if (callStatus == SubscriberCallStatus.Transmitting)
            {
                SetImage(txImg, true);
                return;
            }
            if (IsPlayingRecording)
            {
                SetImage(replayImg, true);
                return;
            }
            if (IsCheckingRadio)
            {
                SetImage(radioCheckImg, true);
                return;
            }
            // With no status yet, the row shows the unavailable icon of its device kind.
            if (currentStatus == null)
            {
                String image = "";
                // This is an exact type test, so subclasses of PCUserEx take the else branch. A
                // client is shown as a phone when its computerUser is Android or IOS or when it is
                // not a PCUserEx, and as a desktop otherwise. Non-client users get the radio icon.
                if (user.GetType() == typeof(TurboVUi.PCUserEx))
                {
                    TurboVUi.PCUserEx pcUser = (TurboVUi.PCUserEx)user;
                    if (pcUser.computerUser == "Android" || pcUser.computerUser == "IOS")
                    {
                        image = user.isClient == true ? phoneunavailableImg : unavailableImg;
                    }
                    else
                    {
                        image = user.isClient == true ? PCunavailableImg : unavailableImg;
                    }
                }
                else
                {
                    image = user.isClient == true ? phoneunavailableImg : unavailableImg;
                }
                SetImage(image, false);
                return;
            }
            // Groups always get the group icon whatever their status code. Only a code of 0 counts
            // as available.
            if (this.currentStatus.user.isGroup)
            {
                SetImage(groupImg, false);
            }
            else
            {
                if (this.currentStatus.status == 0)
                {
                    String image = "";
                    if (user.GetType() == typeof(TurboVUi.PCUserEx))
                    {
                        TurboVUi.PCUserEx pcUser = (TurboVUi.PCUserEx)user;
                        if (pcUser.computerUser == "Android" || pcUser.computerUser == "IOS")
                        {
                            image = user.isClient == true ? phoneavailableImg : availableImg;
                        }
                        else
                        {
                            image = user.isClient == true ? PCavailableImg : availableImg;
                        }
                    }
                    else
                    {
                        image = user.isClient == true ? phoneavailableImg : availableImg;
                    }
                    SetImage(image, false);
                }
                else
                {
                    String image = "";
                    if (user.GetType() == typeof(TurboVUi.PCUserEx))
                    {
                        TurboVUi.PCUserEx pcUser = (TurboVUi.PCUserEx)user;
                        if (pcUser.computerUser == "Android" || pcUser.computerUser == "IOS")
                        {
                            image = user.isClient == true ? phoneunavailableImg : unavailableImg;
                        }
                        else
                        {
                            image = user.isClient == true ? PCunavailableImg : unavailableImg;
                        }
                    }
                    else
                    {
                        image = user.isClient == true ? phoneunavailableImg : unavailableImg;
                    }
                    SetImage(image, false);
                }
            }
        }

        /// <summary>
        /// The id of the last call heard from this subscriber, for replay; null when none.
        /// </summary>
        public string CallId => client?.ClientController.AudioHistoryPlayer.GetLastCallId(user);

        /// <summary>
        /// Hides the base property with new, so the colour changes apply only when the setter is
        /// called through a SubscriberItemModel reference.
        /// </summary>
        public new bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                base.IsSelected = value;
                // A selected row gets a light grey background. Otherwise the background is
                // transparent.
                this.BackgroundColor = IsSelected ? Color.FromRgb(230, 230, 230) : Color.Transparent;

                this.TitleColor = IsSelected ? Color.White : UIConstants.ListViewTextColor;
            }
        }
    }

    /// <summary>
    /// Ordered by SubscriberItemComparer. It holds one row per remote user who has a status,
    /// excluding the logged-in user. Handlers that change the collection run through
    /// Device.BeginInvokeOnMainThread.
    /// </summary>
    public class SubscriberList : OrderedObservableCollection<SubscriberItemModel>
    {
        private TurboVUIClient client;
        
        /// <summary>
        /// Starts with an empty handler, so raising it needs no subscriber.
        /// </summary>
        public event Action<ListViewItemModel> OnContextMenuOpen = (e) => { };
        /// <summary>
        /// Handlers are attached before the existing statuses are read, so an update that arrives
        /// meanwhile is still queued. AddOrUpdateItem then merges it with the seeded row rather
        /// than adding a duplicate.
        /// </summary>
        public SubscriberList(TurboVUIClient client) : base(new SubscriberItemComparer())
        {
            this.client = client;
            this.client.ClientController.AudioHistoryPlayer.PauseChanged += OnPlaybackPause;
            this.client.ClientController.Statuses.SubscriberStatusUpdate += subscriberStatus_StatusUpdate;
            this.client.ClientController.Session.ConnectionStatusChanged += ConnectionStatusChanged;
            this.client.ClientController.Statuses.SubscriberStatusRemoved += subscriberStatus_StatusRemove;


            var lookup = this.client.ClientController.Statuses.GetAllSubscriberStatus();
            foreach (var userStatus in lookup)
            {
                this.AddOrUpdateItem(userStatus);
            }
        }

        ~SubscriberList()
        {
            Dispose();
        }

        /// <summary>
        /// Unsubscribes from all four client events, then disposes every row through Clear so their
        /// call-event handlers go too.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.client.ClientController.AudioHistoryPlayer.PauseChanged -= OnPlaybackPause;
            this.client.ClientController.Statuses.SubscriberStatusUpdate -= subscriberStatus_StatusUpdate;
            this.client.ClientController.Session.ConnectionStatusChanged -= ConnectionStatusChanged;
            this.client.ClientController.Statuses.SubscriberStatusRemoved -= subscriberStatus_StatusRemove;

            this.Clear();
        }

        /// <summary>
        /// Declared with new, so base-typed references call the base Clear and skip disposing rows.
        /// </summary>
        public new void Clear()
        {
            //must call dispose to make sure we remove the event handlers
            foreach (SubscriberItemModel item in this)
            {
                item.ContextMenuClickCommand.OnClick -= OnItemContextMenuClicked;
                item.Dispose();
            }
            base.Clear();
        }

        /// <summary>
        /// Removes desktop clients but keeps mobile clients and radios. Rows are gathered first and
        /// removed afterwards, because removing from the collection while enumerating it would
        /// break the foreach.
        /// </summary>
        public void ClearPCClients()
        {
            List<SubscriberItemModel> removeItems = new List<SubscriberItemModel>();
            //must call dispose to make sure we remove the event handlers
            foreach (SubscriberItemModel item in this)
            {
                if (item.User.isClient == true)
                {
                    TurboVUi.PCUserEx pcUser = (TurboVUi.PCUserEx)item.User;
                    if (!((pcUser.computerUser == "Android") || (pcUser.computerUser == "IOS")))
                    {
                        item.ContextMenuClickCommand.OnClick -= OnItemContextMenuClicked;
                        item.Dispose();
                        removeItems.Add(item);
                    }
                }
            }

            foreach (SubscriberItemModel removeItem in removeItems)
            {
                this.Remove(removeItem);
            }
        }

        /// <summary>
        /// On login only desktop clients are dropped. On disconnect every row is dropped, and
        /// statuses arriving later rebuild the list. Both run on the main thread because they
        /// change the bound collection.
        /// </summary>
        private void ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            if (status == ClientConnectionStatus.LoggedIn)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ClearPCClients();
                });
            }
            else if (status == ClientConnectionStatus.Disconnected)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Clear();
                });
            }
        }

        private void subscriberStatus_StatusUpdate(ClientSubscriberStatusManager manager, TurboVUi.UserAvailabilityStructV2 msg)
        {
            this.AddOrUpdateItem(msg);
        }

        private void subscriberStatus_StatusRemove(ClientSubscriberStatusManager manager, TurboVUi.UserAvailabilityStructV2 msg)
        {
            this.RemoveItem(msg);
        }

        /// <summary>
        /// Only pausing is handled: every row's replay flag is cleared, which redraws rows that
        /// were showing the record icon. Resuming changes no row.
        /// </summary>
        private void OnPlaybackPause(AudioHistoryPlayer obj)
        {
            if (obj.Paused)
            {
                foreach (SubscriberItemModel item in this)
                {
                    item.IsPlayingRecording = false;
                }
            }
        }

        /// <summary>
        /// Filters run on the calling thread. Nothing is added before a user is logged in, for a
        /// message without a user, or for the logged-in user's own id. The lookup and the add run
        /// later on the main thread, so they need their own try/catch: the outer one cannot see
        /// exceptions raised inside the queued lambda. Both report to App Center Crashes instead of
        /// rethrowing.
        /// </summary>
        private void AddOrUpdateItem(TurboVUi.UserAvailabilityStructV2 msg)
        {
            try
            {
                var curUser = client.ClientController.Session.CurrentUser;
                if (curUser == null)
                {
                    return;
                }

                if (msg.user == null)
                {
                    return;
                }

                if (client.ClientController.Session.CurrentUser.id == msg.user.id)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var item = this.FirstOrDefault((s) => s.Status.user.Equals(msg.user));
                        if (item == null)
                        {
                            // Status is set before Add, so the comparer and the Status-based
                            // lookup see a row that already has its user.
                            item = new SubscriberItemModel(msg.user, client);
                            item.Status = msg;
                            item.ContextMenuClickCommand.OnClick += OnItemContextMenuClicked;
                            this.Add(item);
                        }
                        else
                        {
                            item.Status = msg;
                        }
                    }
                    catch (Exception e)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    }
                });
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        private void RemoveItem(TurboVUi.UserAvailabilityStructV2 msg)
        {
            // Runs on the main thread like AddOrUpdateItem, so an add and a later removal for the
            // same user are applied in the order they were queued.
            Device.BeginInvokeOnMainThread(() =>
            {
                var item = this.FirstOrDefault((s) => s.Status.user.Equals(msg.user));
                if (item != null)
                {
                    // Detached and disposed as Clear does, so its subscription and timer end with it.
                    item.ContextMenuClickCommand.OnClick -= OnItemContextMenuClicked;
                    item.Dispose();
                    this.Remove(item);
                }
            });
        }

        /// <summary>
        /// Passes the row through as SubscriberItemModel. A row of another type arrives as null.
        /// </summary>
        private void OnItemContextMenuClicked(ListViewItemModel item)
        {
            this.OnContextMenuOpen?.Invoke(item as SubscriberItemModel);
        }
    }
}
