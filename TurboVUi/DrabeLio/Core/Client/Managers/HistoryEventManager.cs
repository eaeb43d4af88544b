using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DrabeLio.Core.IO.MessageDispatcher;
using ValneTia;
using ValneTia.Logging;
using TurboVUi;

namespace DrabeLio.Core.Client.Managers {

  /// <summary>
  /// Keeps the newest history event per radio user and drops entries older than 24 hours, measured
  /// by the supplied time source.
  /// </summary>
  public class HistoryEventManager {

    /// <summary>
    /// Fetches history events for a specific user in ascending order (oldest to most recent)
    /// </summary>
    public class HistoryFetcher {
      /// <summary>
      /// Event to fire when history events have been queried
      /// </summary>
      public event Action<HistoryEventManager.HistoryFetcher, IEnumerable<GWHistoryEvent>>
        HistoryEventsQueried;

      /// <summary>
      /// Event to fire when the history query is complete (no more history events to query
      /// </summary>
      public event Action<HistoryEventManager.HistoryFetcher> QueryComplete;

      /// <summary>
      /// The last history query that was sent
      /// </summary>
      private QueryHistoryMsg lastQuery = null;

      /// <summary>
      /// The user that history events are being fetched for
      /// </summary>
      private readonly User user;

      /// <summary>
      /// The starting point for next query
      /// </summary>
      private DateTime queryDateTime;

      /// <summary>
      /// The network manager to use that the history requests are sent over
      /// </summary>
      private readonly IConnectionManager manager;

      /// <summary>
      /// Event to signal that a response has been received for the last history query sent
      /// </summary>
      private readonly AutoResetEvent resetEvent;

      /// <summary>
      /// The last batch history events that were retrieved during the last query
      /// </summary>
      private IEnumerable<GWHistoryEvent> lastItemsQueried;

      /// <summary>
      /// Initialize a new HistoryFetcher object
      /// </summary>
      /// <param name="manager"></param>
      /// <param name="user"></param>
      public HistoryFetcher(IConnectionManager manager, User user) {
        this.user = user;
        this.manager = manager;
        HasNext = true;
        // MaxValue makes the first query start from the newest available history.
        queryDateTime = DateTime.MaxValue;
        resetEvent = new AutoResetEvent(false);
      }

      /// <summary>
      /// Gets a value indicating whether there are more history events that have yet to be
      /// queried
      /// </summary>
      public bool HasNext { get; private set; }

      /// <summary>
      /// Checks to see if a history query reply object matches with the last history query
      /// sent. This is important so that queries that have yet to receive a reply, and are
      /// canceled can be ignored.
      /// </summary>
      /// <param name="reply">History reply object</param>
      /// <returns></returns>
      private bool ResponseMatchesRequest(QueryHistoryReply reply) {
        lock (this) {
          if (lastQuery != null) {
            bool isUser = (lastQuery.user != null &&
                           lastQuery.user.Equals(reply.user)) ||
                          (lastQuery.user == null && reply.user == null);

            return isUser &&
                   lastQuery.start == reply.start &&
                   lastQuery.searchForward == reply.searchForward;
          }
          return false;
        }
      }

      /// <summary>
      /// Triggers when a QueryHistoryReply is sent from the network
      /// </summary>
      /// <param name="connection">NetworkManager</param>
      /// <param name="args">Contains QueryHistoryReply object</param>
      private void connection_QueryHistoryReply(object connection,
        MessageReceivedArgs<QueryHistoryReply> args) {
        QueryHistoryReply reply = args.Payload;

        if (ResponseMatchesRequest(reply)) {
          List<GWHistoryEvent> events = new List<GWHistoryEvent>();

          events.AddRange(reply.audio);
          events.AddRange(reply.text);
          events.AddRange(reply.emergency);

          // Newest first, so the last element is the oldest event in the batch and sets where the
          // next page starts.
          events = events.OrderByDescending(s => s.timestamp).ToList();

          lastItemsQueried = events;
          if (events.Any()) {
            OnHistoryEventsQueried(events);
            // The next query starts one millisecond before the oldest event just returned, so that
            // event is not fetched again. For example, an oldest timestamp of 10:00:00.500 gives
            // 10:00:00.499.
            queryDateTime = events[events.Count - 1].timestamp.AddMilliseconds(-1);
          }
          else {
            // An empty reply is the only way paging ends. After this HasNext stays false and
            // QueryComplete is raised.
            HasNext = false;
            OnQueryComplete();
          }
          // Only a reply that matches the last query wakes Next; replies for a different user,
          // start or direction are dropped without signalling.
          resetEvent.Set();
        }
      }

      private void sendQuery(DateTime start) {
        // Each request asks for at most 100 events, with searchForward false, paging back in time
        // from start.
        lastQuery = new QueryHistoryMsg(start, user, false, 100);
        manager.Send(lastQuery);
      }

      private void OnHistoryEventsQueried(IEnumerable<GWHistoryEvent> events) {
        if (HistoryEventsQueried != null) {
          HistoryEventsQueried(this, events);
        }
      }

      private void OnQueryComplete() {
        if (QueryComplete != null) {
          QueryComplete(this);
        }
      }

      /// <summary>
      /// Fetches the next batch of history events
      /// </summary>
      /// <param name="timeout">Amount of time to wait before canceling query</param>
      /// <returns></returns>
      public IEnumerable<GWHistoryEvent> Next(TimeSpan timeout) {
        // The reply handler is registered only on the first call. After Stop clears lastQuery, the
        // next call registers it again.
        if (lastQuery == null) {
          manager.RegisterObject<QueryHistoryReply>(connection_QueryHistoryReply);
        }

        bool success = false;
        try {
          sendQuery(queryDateTime);
          success = true;
        }
        catch (IOException ex) {
          ValneTia.Logging.Logger.Exception(ex);
          ValneTia.Logging.Logger.Error("HistoryFetcher.Next : " + ex);
        }

        if (success) {
          // The AutoResetEvent is consumed here. On timeout, null is returned, the same result as
          // a send failure.
          bool subscribed = resetEvent.WaitOne(timeout);
          if (subscribed)
            return lastItemsQueried;
        }
        return null;
      }

      /// <summary>
      /// Cancels pending history queries
      /// </summary>
      public void Stop() {
        // Once lastQuery is null, late replies fail ResponseMatchesRequest and are ignored.
        if (lastQuery != null) {
          manager.UnregisterObject<QueryHistoryReply>(connection_QueryHistoryReply);

          //Only lock / update query status after unregistering network event.
          lock (this) {
            lastQuery = null;
          }

          OnQueryComplete();
        }
      }
    }

    private static readonly TimeSpan MaxItemAge = TimeSpan.FromHours(24);

    /// <summary>
    /// Triggers when new history items have arrived
    /// </summary>
    public event HistoryEventUpdateHandler HistoryEventUpdate;
    /// <summary>
    /// Triggers when a history item is removed from the collection
    /// </summary>
    public event HistoryEventRemovedHandler HistoryEventRemoved;
    /// <summary>
    /// Triggers when all of the history items are removed.
    /// </summary>
    public event HistoryEventsClearedHandler HistoryEventsCleared;

    /// <summary>
    /// Internal network manager object
    /// </summary>
    private readonly IConnectionManager connection;
    /// <summary>
    /// Internal timesource to use to track the elapsed amount of time an item has been in the
    /// history event collection
    /// </summary>
    private readonly ITimeSource timeSource;
    /// <summary>
    /// Event for waiting for a history query to complete. Currently not used.
    /// </summary>
    private readonly AutoResetEvent resetEvent;
    /// <summary>
    /// The collection of history events received
    /// </summary>
    private readonly Dictionary<User, GWHistoryEvent> recentHistory;
    /// <summary>
    /// Internal timer to use to trigger checks to see if items should be removed because
    /// they have been in the history event list for too long
    /// </summary>
    private readonly Timer timer;
    /// <summary>
    /// Initialize a HistoryEventManager object
    /// </summary>
    /// <param name="connection">Network Manager</param>
    /// <param name="timesource">TimeSource</param>
    public HistoryEventManager(IConnectionManager connection, ITimeSource timesource) {
      if (connection == null)
        throw new ArgumentNullException("connection");
      if (timesource == null)
        throw new ArgumentNullException("timesource");

      this.connection = connection;
      this.timeSource = timesource;
      recentHistory = new Dictionary<User, GWHistoryEvent>();
      resetEvent = new AutoResetEvent(false);
      RegisterEvents();

      // Runs right away and then every ten minutes, so an entry can outlive 24 hours by up to ten
      // minutes.
      timer = new Timer(checkForExpiredHistory, null, TimeSpan.Zero, TimeSpan.FromMinutes(10));

    }

    /// <summary>
    /// Checks the history items to remove any that have been around too long
    /// </summary>
    /// <param name="state">Reserved for future use.</param>
    private void checkForExpiredHistory(Object state) {
      List<User> itemsToRemove = new List<User>();

      lock (recentHistory) {
        DateTime utcNow = timeSource.DateTime;
        foreach (User user in recentHistory.Keys) {
          GWHistoryEvent item = recentHistory[user];
          // The age is taken against a fresh clock reading instead of utcNow, so readings can
          // differ slightly within one pass.
          TimeSpan timeElapsed = timeSource.DateTime - item.timestamp;
          if (timeElapsed >= MaxItemAge) {
            itemsToRemove.Add(user);
          }
        }
      }

      // Removal happens after the keys have been collected, because the dictionary cannot be
      // changed while it is being enumerated; each removal takes the lock again and skips a key
      // that a reconnect or another event has removed meanwhile.
      foreach (User user in itemsToRemove) {
        GWHistoryEvent item;
        lock (recentHistory) {
          if (!recentHistory.TryGetValue(user, out item)) continue;
          recentHistory.Remove(user);
        }
        OnRemoveItem(item);
      }

    }

    /// <summary>
    /// Register network events
    /// </summary>
    private void RegisterEvents() {
      connection
        .RegisterObject<QueryMostRecentHistoryReply>(connection_QueryMostRecentHistoryReply);
      connection.RegisterObject<GWAudioHistoryEvent>(connection_AudioHistoryEvent);
      connection.RegisterObject<GWTextHistoryEvent>(connection_TextHistoryEvent);
      connection.RegisterObject<GWEmergencyHistoryEvent>(connection_EmergencyHistoryEvent);
      connection.ConnectionStatusChanged += connection_ConnectionStatusChanged;
    }

    private void connection_ConnectionStatusChanged(object sender, ClientConnectionStatus status) {
      if (status == ClientConnectionStatus.LoggedIn) {
        QueryMostRecentHistoryMsg msg = new QueryMostRecentHistoryMsg();
        // any time we log in, we want to pull down
        // any history it may have missed.
        try {
          connection.Send(msg);
        }
        catch (IOException ex) {
          // Known not-logged-in and closed-socket messages are matched case-insensitively and are
          // not logged as exceptions. Every IOException is still logged as an error.
          switch (ex.Message.ToLower()) {
            case "the gateway connection isn't logged in.":
            case "system.invalidoperationexception: the gateway connection isn't logged in.":
            case "socket closed.":
              break;
            default:
              Logger.Exception(ex);
              break;
          }
          Logger.Error("HistoryEventManager.connection_ConnectionStatusChanged : " + ex);
        }
        catch (Exception) {
          // possibly socket has been closed already.
        }
      }
      else if (status == ClientConnectionStatus.Connecting) {
        // Reconnecting discards all history. The next LoggedIn status sends a fresh
        // most-recent query to refill it.
        lock (recentHistory) {
          recentHistory.Clear();
        }
        OnHistoryCleared();
      }
    }

    /// <summary>
    /// Attempts to get the "radio user" from a history item. This is a user that isn't "all
    /// call"
    /// </summary>
    /// <param name="historyItem"></param>
    /// <returns></returns>
    private User getRadioUserFrom(GWHistoryEvent historyItem) {
      // Keys by whichever party is not a client. If both sides are clients, the result is null and
      // the event is not stored.
      if (!historyItem.user.isClient) {
        return historyItem.user;
      }
      GWAudioHistoryEvent audio = historyItem as GWAudioHistoryEvent;
      GWTextHistoryEvent text = historyItem as GWTextHistoryEvent;
      if (audio != null) {
        if (!audio.toUser.isClient) {
          return audio.toUser;
        }
      }
      else if (text != null) {
        if (!text.toUser.isClient)
          return text.toUser;
      }
      return null;
    }

    /// <summary>
    /// Adds items to recent history. eventually this will trigger an event to alert that
    /// an item has been added.
    /// </summary>
    /// <param name="historyItems"></param>
    private void addItemToRecentHistory(params GWHistoryEvent[] historyItems) {
      int numItems = historyItems.Length;

      List<GWHistoryEvent> eventItemsUpdated = new List<GWHistoryEvent>();

      lock (recentHistory) {
        for (int i = 0; i < numItems; i++) {
          GWHistoryEvent item = historyItems[i];

          if (item is GWAudioHistoryEvent) {
            GWAudioHistoryEvent rcvMsg = (GWAudioHistoryEvent)item;
            // A group call from an unknown user is rewritten in place as an all-call, so the
            // payload object seen by callers is changed.
            if (rcvMsg.audio_dir == AUDIOEVENT_DIR.GROUP && rcvMsg.user.IsUnknown) {
              //transform the new history event to look like an allcall entry
              rcvMsg.audio_dir = AUDIOEVENT_DIR.ALLCALL;
              rcvMsg.toGroup = (int)User.CreateAllCall().id;
              item = rcvMsg;
            }
          }

          User key = getRadioUserFrom(item);
          if (key != null) {
            // Later items overwrite earlier ones for the same user, so the last item in the array
            // wins, whatever its timestamp.
            recentHistory[key] = item;
            eventItemsUpdated.Add(item);
          }
        }
      }

      // Raised outside the lock, even when no item was stored (an empty array).
      OnUpdatedItems(eventItemsUpdated.ToArray());
    }

    /// <summary>
    /// Raises event : HistoryCleared
    /// </summary>
    protected void OnHistoryCleared() {
      if (HistoryEventsCleared != null) {
        HistoryEventsCleared(this);
      }
    }

    /// <summary>
    /// Raises event: HistoryEventUpdate
    /// </summary>
    /// <param name="item">Item updated</param>
    protected void OnUpdatedItems(params GWHistoryEvent[] item) {
      if (HistoryEventUpdate != null) {
        HistoryEventUpdate(this, item);
      }
    }

    /// <summary>
    /// Raises event : HistoryItemRemoved
    /// </summary>
    /// <param name="item">History Event removed</param>
    protected void OnRemoveItem(GWHistoryEvent item) {
      if (HistoryEventRemoved != null) {
        HistoryEventRemoved(this, item);
      }
    }

    /// <summary>
    /// Receives an audio history event message from the gateway.
    /// </summary>
    /// <param name="connection">NetworkManager</param>
    /// <param name="args">GWAudioHistoryEvent object</param>
    private void connection_AudioHistoryEvent(object connection,
      MessageReceivedArgs<GWAudioHistoryEvent> args) {
      // Audio events whose elapsed time is exactly zero are skipped.
      if (!args.Payload.event_elaps.TotalMilliseconds.Equals(0)) {
        addItemToRecentHistory(args.Payload);
      }
    }

    /// <summary>
    /// Receives a text history event message from the gateway.
    /// </summary>
    /// <param name="connection">NetworkManager</param>
    /// <param name="args">GWTextHistoryEvent object</param>
    private void connection_TextHistoryEvent(object connection,
      MessageReceivedArgs<GWTextHistoryEvent> args) {
      addItemToRecentHistory(args.Payload);
    }

    /// <summary>
    /// Receives an emergency history event message from the gateway.
    /// </summary>
    /// <param name="connection">NetworkManager</param>
    /// <param name="args">GWEmergencyHistoryEvent</param>
    private void connection_EmergencyHistoryEvent(object connection,
      MessageReceivedArgs<GWEmergencyHistoryEvent> args) {
      addItemToRecentHistory(args.Payload);
    }

    /// <summary>
    /// Receives the most Recent Audio / Text / Emergency history event reply
    /// </summary>
    /// <param name="connection">NetworkManager</param>
    /// <param name="args">QueryMostRecentHistoryReply</param>
    private void connection_QueryMostRecentHistoryReply(object connection,
      MessageReceivedArgs<QueryMostRecentHistoryReply> args) {
      List<GWHistoryEvent> events = new List<GWHistoryEvent>();

      events.AddRange(args.Payload.audio);
      events.AddRange(args.Payload.text);
      events.AddRange(args.Payload.emergency);

      // Oldest first, since addItemToRecentHistory keeps the last one per user: the newest.
      addItemToRecentHistory(events.OrderBy(s => s.timestamp).ToArray());
    }

    /// <summary>
    /// Returns a HistoryFetcher object for the specified user
    /// </summary>
    /// <param name="user">User to get history events for</param>
    /// <returns>HistoryFetcher</returns>
    public HistoryFetcher GetHistoryFetcherForUser(User user) {
      return new HistoryFetcher(connection, user);
    }

    /// <summary>
    /// Gets all recent history events (most recent 24 hours)
    /// </summary>
    /// <returns></returns>
    public IEnumerable<GWHistoryEvent> GetRecentHistory() {
      List<GWHistoryEvent> events = new List<GWHistoryEvent>();
      lock (recentHistory) {
        events.AddRange(recentHistory.Values);
      }

      IEnumerable<GWHistoryEvent> orderedEvents = events.OrderByDescending(s => s.timestamp);

      return orderedEvents;
    }
  }
}
