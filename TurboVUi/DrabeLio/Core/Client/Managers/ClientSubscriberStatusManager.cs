/*
 * Tracks the availability of subscribers reported over an IConnectionManager session and raises
 * update, clear and remove events for listeners. Server status messages, client-to-client
 * available and unavailable messages, and two periodic timers all write to subscriberStatus.
 * Client-to-client users are also kept in clientusersStatus, which lets the timers age them out. A
 * connection status change clears both maps; on login it restarts the timers and seeds the
 * permanent subscribers. Reads and writes of the dictionaries are made under submanagerLock,
 * because timer callbacks run on thread-pool threads while message handlers come from the session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using DrabeLio.Core.Client;
using DrabeLio.Core.IO;

namespace DrabeLio.Core.Client.Managers {
    public class ClientSubscriberStatusManager : IDisposable {
        private readonly IConnectionManager session;
        private readonly ITimeSource timesource;
        /// <summary>
        /// Every known subscriber status keyed by user. It backs GetAllSubscriberStatus and
        /// GetSubscriberStatus.
        /// </summary>
        private readonly Dictionary<TurboVUi.User, TurboVUi.UserAvailabilityStructV2> subscriberStatus;
        /// <summary>
        /// Holds only users accepted from PCUserExAvailable messages, and these are the entries the
        /// timers expire and remove. When an entry is removed here it is also removed from
        /// subscriberStatus.
        /// </summary>
        private readonly Dictionary<TurboVUi.User, TurboVUi.UserAvailabilityStructV2> clientusersStatus;

        public event SubscriberStatusUpdateHandler SubscriberStatusUpdate;
        public event SubscriberStatusClearedHandler SubscriberStatusCleared;
        public event SubscriberStatusRemovedHandler SubscriberStatusRemoved;

        private object submanagerLock = new object();

        /// <summary>
        /// Minutes a radio's lastUpdated may lag behind timesource before a non-current server
        /// report marks it Unavailable. It is read afresh on each status message, so changing it
        /// affects later messages only.
        /// </summary>
        public int UnavailableInterval = 30; // in minutes

        private Timer clientInactivateTimer = null;
        private Timer clientRemoveTimer = null;
        /// <summary>
        /// Serves as both the inactivate timer period and the age in ms an Available client user
        /// must exceed to be marked Unavailable.
        /// </summary>
        private const int CLIENTUSER_INACTIVATE_INTERVAL = 31000;
        /// <summary>
        /// Sets the remove timer period. removeClientUsers also receives it, but only uses it as an
        /// age when bRemoveActive is true.
        /// </summary>
        private const int CLIENTUSER_REMOVE_INTERVAL = 60000;

        /// <summary>
        /// Set by AppToBackground, and by AppToForeground when the timers restart. The next
        /// non-current PCUserExAvailable message clears it and passes an empty list, instead of its
        /// own users, to removeAllClientUsersNotInList.
        /// </summary>
        private bool bFirstPCUserExAfterForeground = false;

        public ClientSubscriberStatusManager(IConnectionManager session, ITimeSource timesource)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            this.session = session;
            this.timesource = timesource;

            subscriberStatus = new Dictionary<TurboVUi.User, TurboVUi.UserAvailabilityStructV2>();
            clientusersStatus = new Dictionary<TurboVUi.User, TurboVUi.UserAvailabilityStructV2>();

            // Both timers are created stopped with Timeout.Infinite. They start only on login or
            // on AppToForeground while logged in with client-to-client enabled.
            clientInactivateTimer = new Timer(processInactivateClientTimer, null, Timeout.Infinite, Timeout.Infinite);
            clientRemoveTimer = new Timer(processRemoveClientTimer, null, Timeout.Infinite, Timeout.Infinite);


            // Handlers are attached last, so the dictionaries and timers already exist when the
            // first message is dispatched.
            RegisterEvents();
        }

        public IEnumerable<TurboVUi.UserAvailabilityStructV2> GetAllSubscriberStatus() {
            lock (submanagerLock) {
                // ToArray copies the values inside the lock, so callers enumerate a snapshot
                // rather than the live dictionary.
                return subscriberStatus.Select(s => s.Value).ToArray();
            }
        }

        public TurboVUi.UserAvailabilityStructV2 GetSubscriberStatus(TurboVUi.User user) {
            if (user == null)
                throw new ArgumentNullException("user");

            lock (submanagerLock) {
                if (subscriberStatus.ContainsKey(user)) {
                    return subscriberStatus[user];
                }
            }

            // An unknown user yields null rather than an exception.
            return null;
        }

        private void RegisterEvents() {
            session.ConnectionStatusChanged += session_ConnectionStatusChanged;

            session.RegisterObject<TurboVUi.UserStatusChangeMsgV2>(session_UserStatusChange, false);
            session.RegisterObject<TurboVUi.PCUserExUnavailableMsg>(session_PCUserExUnavailable, false);
            session.RegisterObject<TurboVUi.PCUserExAvailableMsg>(session_PCUserExAvailable, false);

        }


        private void session_ConnectionStatusChanged(object sender, ClientConnectionStatus status) {
            lock (submanagerLock) {
                // Any status change, not only a logout, discards every stored status. Listeners
                // learn of this through one SubscriberStatusCleared event, not through per-user
                // remove events.
                subscriberStatus.Clear();
                clientusersStatus.Clear();

                if (session.ClientToClientEnabled) {
                    clientInactivateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    clientRemoveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

            }

            // Cleared is raised outside the lock and before any re-seeding updates, so listeners
            // reset before the new entries arrive.
            OnSubscriberStatusCleared();

            if (status == ClientConnectionStatus.LoggedIn) {
                // Permanent subscribers are built outside the lock, stored under it, then
                // announced one by one after it is released.
                var permSubs = GetPermanentSubscribers();

                if (session.ClientToClientEnabled) {
                    // The first inactivate tick comes 31 s after login and the first remove tick
                    // 60 s after it.
                    clientInactivateTimer.Change(CLIENTUSER_INACTIVATE_INTERVAL, CLIENTUSER_INACTIVATE_INTERVAL);
                    clientRemoveTimer.Change(CLIENTUSER_REMOVE_INTERVAL, CLIENTUSER_REMOVE_INTERVAL);
                }

                lock (submanagerLock) {
                    foreach (var subscriber in permSubs) {
                        subscriberStatus[subscriber.user] = subscriber;
                    }
                }
                foreach (var subscriber in permSubs) {
                    OnSubscriberStatusUpdate(subscriber);
                }
            }


        }

        public List<TurboVUi.UserAvailabilityStructV2> GetPermanentSubscribers() {
            var currentSubscribers = new List<TurboVUi.UserAvailabilityStructV2>();
            var permSubscribers = new List<TurboVUi.User>();

            foreach (var subscriber in permSubscribers) {
                var status = new TurboVUi.UserAvailabilityStructV2(subscriber);
                status.status = TurboVUi.USER_AVAILABILITY_STATUS.Available;
                currentSubscribers.Add(status);
            }

            return currentSubscribers;
        }

        private void UnregisterEvents() {
            session.ConnectionStatusChanged -= session_ConnectionStatusChanged;
            session.UnregisterObject<TurboVUi.UserStatusChangeMsgV2>(session_UserStatusChange);
            session.UnregisterObject<TurboVUi.PCUserExUnavailableMsg>(session_PCUserExUnavailable);
            session.UnregisterObject<TurboVUi.PCUserExAvailableMsg>(session_PCUserExAvailable);
        }

        /// <summary>
        /// Keeps user and position from an existing record but takes the new status and the current
        /// local time as lastUpdated. expireClientUsers uses it.
        /// </summary>
        private TurboVUi.UserAvailabilityStructV2 createUserAvailabilityMsg(TurboVUi.UserAvailabilityStructV2 userAvail, TurboVUi.USER_AVAILABILITY_STATUS status) {
            return createUserAvailabilityMsg(status, DateTime.Now, userAvail.user, userAvail.latitude, userAvail.longitude, userAvail.speed);
        }

        /// <summary>
        /// Position is copied from gpsinfo only when its Status is CurrentLocation. A null gpsinfo
        /// or any other status gives zero latitude, longitude and speed.
        /// </summary>
        private TurboVUi.UserAvailabilityStructV2 createUserAvailabilityMsg(TurboVUi.User user, TurboVUi.USER_AVAILABILITY_STATUS status, TurboVUi.MobileGpsInfo gpsinfo = null) {
            if ((gpsinfo != null) && (gpsinfo.Status == TurboVUi.MobileGpsStatus.CurrentLocation))
            {
                return createUserAvailabilityMsg(status, DateTime.Now, user, gpsinfo.Lat, gpsinfo.Lon, gpsinfo.Speed);
            }
            else
            {
                return createUserAvailabilityMsg(status, DateTime.Now, user);
            }
        }

        private TurboVUi.UserAvailabilityStructV2 createUserAvailabilityMsg(TurboVUi.USER_AVAILABILITY_STATUS stat, DateTime lstUpd, TurboVUi.User usr) {
            return createUserAvailabilityMsg(stat, lstUpd, usr, 0f, 0f, 0f);
        }

        /// <summary>
        /// Base overload that every other createUserAvailabilityMsg overload ends in; it fills a
        /// new record field by field.
        /// </summary>
        private TurboVUi.UserAvailabilityStructV2 createUserAvailabilityMsg(TurboVUi.USER_AVAILABILITY_STATUS stat, DateTime lstUpd, TurboVUi.User usr, float lat, float lon, float spd) {
            TurboVUi.UserAvailabilityStructV2 msg = new TurboVUi.UserAvailabilityStructV2();
            msg.status = stat;
            msg.lastUpdated = lstUpd;
            msg.user = usr;
            msg.latitude = lat;
            msg.longitude = lon;
            msg.speed = spd;
            return msg;
        }

        /// <summary>
        /// For each listed user, raises SubscriberStatusRemoved with an Unavailable record, then
        /// drops the user from both dictionaries. Messages are ignored while client-to-client is
        /// off.
        /// </summary>
        private void session_PCUserExUnavailable(object connection, MessageDispatcher.MessageReceivedArgs<TurboVUi.PCUserExUnavailableMsg> args) {
            if ((args != null) && (args.Payload != null)) {
                if (session.ClientToClientEnabled) {   // only handle this if client2client feature is active
                    for (var i = 0; i < args.Payload.users.Count(); i++) {
                        var pcuser = args.Payload.users[i];
                        // A new PCUserEx is built from the payload fields, so the removals below
                        // find stored entries through the dictionary's key equality, not by
                        // reference.
                        var user = new TurboVUi.PCUserEx {
                            name = pcuser.name,
                            id = pcuser.id,
                            isGateway = pcuser.isGateway,
                            isAdmin = pcuser.isAdmin,
                            isGroup = pcuser.isGroup,
                            isBase = pcuser.isBase,
                            isClient = pcuser.isClient,
                            isMototrboRadio = pcuser.isMototrboRadio,
                            isMDC = pcuser.isMDC
                        };

                        var subscriberMsg = createUserAvailabilityMsg(user, TurboVUi.USER_AVAILABILITY_STATUS.Unavailable, null);
                        // The remove event fires outside the lock and before the entries are
                        // deleted.
                        OnSubscriberStatusRemove(subscriberMsg);

                        lock (submanagerLock) {
                            clientusersStatus.Remove(user);
                            if (subscriberStatus.ContainsKey(user)) {
                                subscriberStatus.Remove(user);
                            }
                        }


                    }
                }

            }
        }

        /// <summary>
        /// Adds or refreshes client users as Available with a fresh local timestamp, then raises
        /// one update per accepted record. Messages are ignored while client-to-client is off.
        /// </summary>
        private void session_PCUserExAvailable(object connection, MessageDispatcher.MessageReceivedArgs<TurboVUi.PCUserExAvailableMsg> args) {
            if ((args != null) && (args.Payload != null)) {
                if (session.ClientToClientEnabled) {   // only handle this if client2client feature is active
                    var subscriberMsgs = new HashSet<TurboVUi.UserAvailabilityStructV2>();

                    int count = 0;
                    // A non-current list is applied as the full set. Tracked client users, other
                    // than the current user, that have no entry with the same id and name are
                    // removed first. Right after the foreground flag is set, the list passed is
                    // empty, so every tracked client user except the current user is removed.
                    if (!args.Payload.isCurrent) {
                        var removeList = new List<TurboVUi.PCUserEx>();

                        if (!bFirstPCUserExAfterForeground) {
                            removeList = args.Payload.users.ToList();
                        }
                        else {
                            bFirstPCUserExAfterForeground = false;
                        }

                        removeAllClientUsersNotInList(removeList);
                    }

                    lock (submanagerLock) {
                        if (args.Payload.users != null)
                        {
                            for (var i = 0; i < args.Payload.users.Count(); i++)
                            {
                                var user = args.Payload.users[i];
                                // Mobile users, whose computerUser is Android or IOS, are always
                                // accepted. Any other user is accepted only when PC
                                // client-to-client is enabled and gets no position.
                                if ((user.computerUser == "Android") || (user.computerUser == "IOS"))
                                {
                                    TurboVUi.MobileGpsInfo pInfo = null;
                                    // gpsInfo is matched by the index over all users, not only
                                    // mobile ones. For example, 3 users and 2 gpsInfo entries
                                    // leave index 2 without a position.
                                    if (!(i > (args.Payload.gpsInfo.Count()-1)))
                                    {
                                        pInfo = args.Payload.gpsInfo[i];
                                    }
                                    var subscriberMsg = createUserAvailabilityMsg(user, TurboVUi.USER_AVAILABILITY_STATUS.Available, pInfo);

                                    // The timestamp from createUserAvailabilityMsg is what the
                                    // inactivate timer later compares against.
                                    clientusersStatus[subscriberMsg.user] = subscriberMsg;
                                    subscriberMsgs.Add(subscriberMsg);
                                    subscriberStatus[subscriberMsg.user] = subscriberMsg;

                                    count++;
                                }
                                else if (session.PCClientToClientEnabled)
                                {
                                    var subscriberMsg = createUserAvailabilityMsg(user, TurboVUi.USER_AVAILABILITY_STATUS.Available, null);

                                    clientusersStatus[subscriberMsg.user] = subscriberMsg;
                                    subscriberMsgs.Add(subscriberMsg);
                                    subscriberStatus[subscriberMsg.user] = subscriberMsg;

                                    count++;
                                }
                            }

                            // Updates are raised after all entries are stored, while the lock is
                            // still held.
                            foreach (var subscriber in subscriberMsgs) {
                                OnSubscriberStatusUpdate(subscriber);
                            }
                        }

                    }


                }

            }
        }

        /// <summary>
        /// Applies a server status list. An entry is stored and announced only when it is new or
        /// changed, and stale radios can be downgraded to Unavailable.
        /// </summary>
        private void session_UserStatusChange(object connection, MessageDispatcher.MessageReceivedArgs<TurboVUi.UserStatusChangeMsgV2> args) {
            var updatedSubscribers = new HashSet<TurboVUi.UserAvailabilityStructV2>();

            // With UnavailableInterval 30 and the time source at T, inactiveAge is T minus 30
            // minutes. A radio last updated at T minus 40 minutes is then stale.
            var inactiveAge = timesource.DateTime.AddMinutes(-UnavailableInterval);

            lock (submanagerLock) {
                foreach (var msg in args.Payload.status) {
                    var tempMsg = msg;


                    var needContinue = false;

                    // Only non-current reports for single radios, not groups, are aged. A stale
                    // report for a known user becomes Unavailable, or is skipped if the stored
                    // status is already Unavailable. An unknown user keeps its reported status.
                    if (!args.Payload.isDataCurrent && tempMsg.user.isMototrboRadio && !tempMsg.user.isGroup) {  // only move subscribers to inactive from server
                        if (tempMsg.lastUpdated < inactiveAge) {
                            if (subscriberStatus.ContainsKey(tempMsg.user)) {  // only do this if the subscriber is in our list already
                                if (subscriberStatus[tempMsg.user].status == TurboVUi.USER_AVAILABILITY_STATUS.Unavailable) {
                                    needContinue = true;
                                }
                                else {
                                    // A new record is built instead of changing the payload entry.
                                    // It keeps the reported time and position and holds a cloned
                                    // user.
                                    var newMsg = new TurboVUi.UserAvailabilityStructV2();
                                    newMsg.lastUpdated = tempMsg.lastUpdated;
                                    newMsg.latitude = tempMsg.latitude;
                                    newMsg.longitude = tempMsg.longitude;
                                    newMsg.speed = tempMsg.speed;
                                    newMsg.status = TurboVUi.USER_AVAILABILITY_STATUS.Unavailable;
                                    newMsg.user = tempMsg.user.Clone();

                                    tempMsg = newMsg;
                                }

                            }
                        }
                    }

                    if (!needContinue) {

                        // The record is stored and announced only when the user is new or its
                        // record differs by Equals, so identical repeated reports raise no event.
                        if (!subscriberStatus.ContainsKey(tempMsg.user)) {
                            subscriberStatus[tempMsg.user] = tempMsg;
                            updatedSubscribers.Add(tempMsg);
                        } else {
                            if (!subscriberStatus[tempMsg.user].Equals(tempMsg)) {
                                subscriberStatus[tempMsg.user] = tempMsg;
                                updatedSubscribers.Add(tempMsg);
                            }
                        }
                    }
                }
            }

           // Updates are raised after the lock is released.
           foreach(var updatedSubscriber in updatedSubscribers) {
                OnSubscriberStatusUpdate(updatedSubscriber);
            }
        }

        /// <summary>
        /// These raisers invoke handlers synchronously on the calling thread and do nothing when no
        /// handler is attached.
        /// </summary>
        protected void OnSubscriberStatusCleared() {
            if (SubscriberStatusCleared != null) {
                SubscriberStatusCleared(this);
            }
        }
        protected void OnSubscriberStatusUpdate(TurboVUi.UserAvailabilityStructV2 msg) {
            if (SubscriberStatusUpdate != null) {
                SubscriberStatusUpdate(this, msg);
            }
        }

        protected void OnSubscriberStatusRemove(TurboVUi.UserAvailabilityStructV2 msg) {
            if (SubscriberStatusRemoved != null) {
                SubscriberStatusRemoved(this, msg);
            }
        }

        /// <summary>
        /// Requests a radio check on a specifc user.
        /// </summary>
        /// <param name="user">User to request radio check on.</param>
        /// <param name="timeout">Not used; the wait for a response is fixed at ten seconds.</param>
        /// <returns>The result of the radio check operation.</returns>
        /// <see cref="RemoteCheckRadioMsg" />
        /// <see cref="ServerReplyMsg" />
        public RadioCheckResult RemoteCheckRadio(TurboVUi.User user, TimeSpan timeout) {
            var msg = new TurboVUi.RemoteCheckRadioMsg(user);
            var rsp = session.SendAndWait(msg, TimeSpan.FromSeconds(10));
            var serverMsg = rsp as TurboVUi.ServerReplyMsg;

            // A null reply, meaning no answer within the ten-second wait, maps to Timeout. An Ok
            // reply maps to Available and any other reply to Unavailable.
            if (rsp == null) return RadioCheckResult.Timeout;
            else
            if (serverMsg.reply == TurboVUi.SERVER_REPLY.Ok) {
                return RadioCheckResult.Available;
            }
            else {
                return RadioCheckResult.Unavailable;
            }
        }

        /// <summary>
        /// Sends without waiting for a reply, so the returned true means only that Send returned.
        /// </summary>
        public bool RemoteCallAlert(TurboVUi.User user) {
            var msg = new TurboVUi.CallAlertMsg(user);
            session.Send(msg);
            return true;
        }

        /// <summary>
        /// Detaches the session handlers before disposing the timers.
        /// </summary>
        public void Dispose() {
            UnregisterEvents();
            clientInactivateTimer.Dispose();
            clientRemoveTimer.Dispose();
        }

        /// <summary>
        /// Runs on a thread-pool thread every 31 s while the timer is running.
        /// </summary>
        private void processInactivateClientTimer(object state) {
            expireClientUsers(CLIENTUSER_INACTIVATE_INTERVAL);
        }


        /// <summary>
        /// Restarts the timers and arms the foreground flag only when logged in with
        /// client-to-client enabled.
        /// </summary>
        public void AppToForeground() {
            if ((session.ConnectionStatus == ClientConnectionStatus.LoggedIn) && session.ClientToClientEnabled) {
                clientInactivateTimer.Change(CLIENTUSER_INACTIVATE_INTERVAL, CLIENTUSER_INACTIVATE_INTERVAL);
                clientRemoveTimer.Change(CLIENTUSER_REMOVE_INTERVAL, CLIENTUSER_REMOVE_INTERVAL);
                bFirstPCUserExAfterForeground = true;
            }
        }
        /// <summary>
        /// Stops the timers when client-to-client is enabled. The flag is set either way.
        /// </summary>
        public void AppToBackground() {
            if (session.ClientToClientEnabled) {
                clientInactivateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                clientRemoveTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            bFirstPCUserExAfterForeground = true;
        }

        /// <summary>
        /// Because bRemoveActive is false, only entries already marked Unavailable are removed; age
        /// plays no part here.
        /// </summary>
        private void processRemoveClientTimer(object state) {
            removeClientUsers(CLIENTUSER_REMOVE_INTERVAL, false);
        }

        /// <summary>
        /// Marks Available client users as Unavailable in both dictionaries when their lastUpdated
        /// is more than howOld ms before now, and raises an update for each. For example, with
        /// howOld 31000, an entry stamped 40 s ago is expired and its new record is stamped now.
        /// Nothing happens unless logged in.
        /// </summary>
        private void expireClientUsers(int howOld) {
            if (session.ConnectionStatus == ClientConnectionStatus.LoggedIn) {
                lock (submanagerLock) {
                    if (clientusersStatus.Count > 0)
                    {
                        var iCount = 0;
                        var expiredTime = DateTime.Now.AddMilliseconds(-howOld);

                        // ToList snapshots the matches, so the dictionaries can be written during
                        // the loop.
                        var activeSubs = clientusersStatus.Where(u => (u.Value.status == TurboVUi.USER_AVAILABILITY_STATUS.Available) && (u.Value.lastUpdated < expiredTime)).ToList();

                        foreach (var subKeyVal in activeSubs)
                        {
                            var subscriberMsg = createUserAvailabilityMsg(subKeyVal.Value, TurboVUi.USER_AVAILABILITY_STATUS.Unavailable);

                            clientusersStatus[subscriberMsg.user] = subscriberMsg;
                            subscriberStatus[subscriberMsg.user] = subscriberMsg;
                            OnSubscriberStatusUpdate(subscriberMsg);
                            iCount++;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Removes client users that are Unavailable and, when bRemoveActive is true, any whose
        /// lastUpdated is older than howOld ms. Each raises SubscriberStatusRemoved before it is
        /// deleted from both dictionaries. A client user that is not refreshed is first marked
        /// Unavailable by the inactivate timer, then dropped on a later remove tick.
        /// </summary>
        private void removeClientUsers(int howOld, bool bRemoveActive = false) {
            if (session.ConnectionStatus == ClientConnectionStatus.LoggedIn) {
                lock (submanagerLock) {
                    if (clientusersStatus.Count > 0)
                    {
                        var iCount = 0;
                        var expiredTime = DateTime.Now.AddMilliseconds(-howOld);

                        var inactiveSubs = clientusersStatus.Where(u => (u.Value.status == TurboVUi.USER_AVAILABILITY_STATUS.Unavailable) |
                        (bRemoveActive && (u.Value.lastUpdated < expiredTime))).ToList();

                        foreach (var subKeyVal in inactiveSubs)
                        {
                            OnSubscriberStatusRemove(subKeyVal.Value);

                            clientusersStatus.Remove(subKeyVal.Key);
                            if (subscriberStatus.ContainsKey(subKeyVal.Key)) subscriberStatus.Remove(subKeyVal.Key);
                            iCount++;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Removes every tracked client user, except the session's current user matched by id, that
        /// has no entry in pcUsers with the same id and name. Each raises SubscriberStatusRemoved
        /// before deletion. An empty list removes all of them except the current user.
        /// </summary>
        private void removeAllClientUsersNotInList(List<TurboVUi.PCUserEx> pcUsers) {
            int iCount = 0;
            lock (submanagerLock) {
                if (clientusersStatus.Count > 0) {
                    var inactiveSubs = clientusersStatus.Where(u => u.Key.id != session.CurrentUser.id).ToList();

                    foreach (var subKeyVal in inactiveSubs) {
                        var matchingUsers = pcUsers.Where(u => (u.id == subKeyVal.Key.id) && (u.name == subKeyVal.Key.name));

                        var countMatching = matchingUsers.Count();

                        if (countMatching==0) {
                            OnSubscriberStatusRemove(subKeyVal.Value);

                            clientusersStatus.Remove(subKeyVal.Key);
                            if (subscriberStatus.ContainsKey(subKeyVal.Key)) subscriberStatus.Remove(subKeyVal.Key);
                            iCount++;
                        }
                    }
                }

            }
        }

    }
}
