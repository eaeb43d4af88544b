/*
 * Keeps a per-user cache of text messages, fed by HistoryEventManager updates and keyed by the
 * other party of each conversation. ClientTextHistory maps each user to a UserTextHistory, which
 * keeps at most 25 texts newest first, drops repeats by timestamp and raises OnAddText; the owner
 * forwards that event. GetMostRecentFromEachUser sends a text query until one is answered and then
 * serves the cache. UserTextHistory.GetAll fetches the user's older history from the gateway once.
 * A disconnect or Clear empties the cache, and the next call queries the gateway again. The
 * dictionary and the lists are accessed under lock(this) on their owning object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;
using DrabeLio.Core.IO;
using static DrabeLio.Core.TextMessageCache;
using TurboVUi;

namespace TurboVUiAppController
{
    /// <summary>
    /// Cached view of the TurboVUi gateway's text message history
    /// </summary>
    public class ClientTextHistory
    {
        HistoryEventManager history;
        ClientController client;
        bool hasGottenRecentTexts;
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action<TextMessage> OnAddText = a => { };
        /// <summary>
        /// One entry per conversation partner, created on first use by GetUserTexts.
        /// </summary>
        Dictionary<UserKey, UserTextHistory> userTexts = new Dictionary<UserKey, UserTextHistory>();
        /// <summary>
        /// Set by the reply handler when a text query is answered; reset before each query.
        /// </summary>
        readonly ManualResetEvent queryReplyEvent = new ManualResetEvent(false);

        public ClientTextHistory(ClientController client, HistoryEventManager history)
        {
            this.client = client;
            this.history = history;
            
            this.client.Session.ConnectionStatusChanged += OnConnectionStatusChange;
            this.history.HistoryEventUpdate += OnNewHistoryEvent;
            this.client.Connection.RegisterObject<QueryMostRecentHistoryReply>(connection_QueryMostRecentHistoryReply);
        }

        public void Clear()
        {
            hasGottenRecentTexts = false;
            lock (this) userTexts.Clear();
        }

        private void OnConnectionStatusChange(object sender, ClientConnectionStatus status)
        {
            // A disconnect drops the cache so that the next request queries the gateway again.
            if (status == ClientConnectionStatus.Disconnected)
            {
                lock (this) userTexts.Clear();
                hasGottenRecentTexts = false;
            }
        }

        private void OnNewHistoryEvent(HistoryEventManager sender, IEnumerable<GWHistoryEvent> updates)
        {
            foreach (GWTextHistoryEvent textEvent in updates.OfType<GWTextHistoryEvent>())
            {
                AddText(textEvent);
            }
        }

        private void AddText(GWTextHistoryEvent textEvent)
        {
            // GetUserTexts takes this same lock again, which Monitor allows on the same thread.
            lock (this)
            {
                UserTextHistory textuser = GetUserTexts(textEvent);
                textuser.AddText(textEvent);
            }
        }

        private UserTextHistory GetUserTexts(GWTextHistoryEvent textEvent)
        {
            // A text sent by this client is filed under its recipient and a received one under its
            // sender, so both directions share one history.
            if (textEvent.user.isClient)
            {
                return GetUserTexts(textEvent.toUser);
            }
            else
            {
                return GetUserTexts(textEvent.user);
            }
        }

        public UserTextHistory GetUserTexts(TurboVUi.User user)
        {
            lock (this)
            {
                var key = new UserKey(user);
                if (this.userTexts.ContainsKey(key))
                {
                    return this.userTexts[key];
                }
                else
                {
                    var textHistory = new UserTextHistory(user, this.history);
                    // New histories pass their additions through OnAddItem to this object's
                    // OnAddText.
                    textHistory.OnAddText += OnAddItem;
                    this.userTexts.Add(key, textHistory);
                    return textHistory;
                }
            }
        }

        public IEnumerable<TextMessage> GetMostRecentFromEachUser()
        {
            // Queries the gateway only until one reply without audio or emergency entries has
            // arrived; after that the cache is served.
            if (!hasGottenRecentTexts)
            {
                var msg = new QueryMostRecentHistoryMsg();
                msg.Filter = QueryHistoryFilter.Text;
                queryReplyEvent.Reset();
                client.Connection.Send(msg);
                // wait for reply for up to 3 seconds
                if (!queryReplyEvent.WaitOne(TimeSpan.FromSeconds(3)))
                {
                    // On timeout the flag stays false, so the next call queries again.
                    return new TextMessage[0];
                }
            }

            // The reply handler only signals; the texts themselves reach the cache through
            // HistoryEventUpdate. Users whose history is empty are left out.
            lock (this)
            {
                return userTexts
                    .Select(kv => kv.Value.GetMostRecent())
                    .Where(t => t != null)
                    .ToArray();
            }
        }

        private void connection_QueryMostRecentHistoryReply(object connection, MessageDispatcher.MessageReceivedArgs<QueryMostRecentHistoryReply> args)
        {
            var payload = args.Payload;
            // Only a reply with no audio or emergency entries counts as the answer to the text
            // query, whether or not it has texts.
            if (payload.audio.Count() == 0 && payload.emergency.Count() == 0)
            {
                // Set before signalling so that the waiting caller sees it once WaitOne returns.
                hasGottenRecentTexts = true;
                queryReplyEvent.Set();
            }
        }

        private void OnAddItem(TextMessage textEvent)
        {
            this.OnAddText(textEvent);
        }
    }

    /// <summary>
    /// Texts that have been sent or received with a specific user
    /// </summary>
    public class UserTextHistory
    {
        /// <summary>
        /// Upper bound on texts kept per user; older ones are trimmed on each add.
        /// </summary>
        private const int MAXCOUNT = 25;

        HistoryEventManager history;
        List<TextMessage> list = new List<TextMessage>();
        bool hasBeenLoaded;

        public UserTextHistory(TurboVUi.User user, HistoryEventManager history)
        {
            User = user;
            this.history = history;
        }

        public TurboVUi.User User { get; private set; }
        public event Action<TextMessage> OnAddText = a => { };
        public void AddText(GWTextHistoryEvent textEvent)
        {
            lock (this)
            {
                // only add the message if it isn't already in our list
                if (!list.Any(t => t.TextEvent.timestamp == textEvent.timestamp))
                {
                    var textMessage = new TextMessage(this.User, textEvent);
                    this.list.Add(textMessage);
                    // Re-sorts newest first and keeps the MAXCOUNT newest, which GetMostRecent
                    // relies on when it reads index 0.
                    this.list = this.list.OrderByDescending(t => t.TextEvent.timestamp).Take(MAXCOUNT).ToList();
                    this.OnAddText(textMessage);
                }
            }
        }

        public TextMessage GetMostRecent()
        {
            lock (this)
            {
                if (this.list.Count > 0)
                {
                    return this.list[0];
                }
                return null;
            }
        }


        /// <summary>
        /// Get all texts with this user, loading them from the gateway on the first call
        /// </summary>
        public IEnumerable<TextMessage> GetAll()
        {
            lock (this)
            {
                // The gateway fetch runs under the lock and can hold it for up to 3 seconds; its
                // AddText calls take the same lock again.
                this.GetTextsFromGateway();
                return this.list.ToArray();
            }
        }

        private void GetTextsFromGateway()
        {
            if (!hasBeenLoaded)
            {
                var texts = history.GetHistoryFetcherForUser(User).Next(TimeSpan.FromSeconds(3));
                // A null result leaves hasBeenLoaded false, so the next GetAll fetches again.
                if (texts != null)
                {
                    hasBeenLoaded = true;
                    foreach (var text in texts.OfType<GWTextHistoryEvent>())
                    {
                        this.AddText(text);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A text message
    /// </summary>
    public class TextMessage
    {
        public TextMessage(TurboVUi.User user, GWTextHistoryEvent textEvent)
        {
            if (textEvent == null) { throw new ArgumentNullException("textEvent"); }
            this.User = user;
            this.TextEvent = textEvent;
        }

        public GWTextHistoryEvent TextEvent { get; private set; }
        public TurboVUi.User User { get; private set; }
        /// <summary>
        /// True if the text was sent, False is the text was received
        /// </summary>
        public bool WasSent { get { return this.TextEvent.user.isClient; } }
    }
}
