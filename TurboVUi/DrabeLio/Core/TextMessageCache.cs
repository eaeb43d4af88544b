/*
 * Keeps the recent text messages for each conversation partner, at most 100 per partner, and
 * raises MessageAdded after each add. Messages are grouped under a UserKey for the other party. A
 * key's equality uses User.IsEqualTo and its hash is the user's own hash code. Every read and
 * write of the dictionary locks it, and the event fires after the lock is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DrabeLio.Core;
using TurboVUi;

namespace DrabeLio.Core
{
    public class TextMessageCache
    {
        public class UserKey
        {
            public User User
            {
                get;
                private set;
            }

            public UserKey(User user)
            {
                if (user == null) throw new ArgumentNullException("user");
                this.User = user;
            }

            /// <summary>
            /// Equality follows User.IsEqualTo while the hash comes from User.GetHashCode. Users
            /// that IsEqualTo treats as equal must also share a hash code, or the dictionary files
            /// them under separate keys and lookups miss.
            /// </summary>
            public override bool Equals(object obj)
            {
                UserKey occ = obj as UserKey;
                if (occ != null)
                {                    
                    return occ.User.IsEqualTo(this.User);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return this.User.GetHashCode();
            }
        }

        public class CachedTextMsg
        {
            public bool SentFromPC { get; private set; }
            public User ToUser { get; private set; }
            public User FromUser { get; private set; }
            public string ToUserDisplayString { get; private set; }
            public string FromUserDisplayString { get; private set; }
            public string Message { get; private set; }
            public DateTime TimeReceived { get; private set; }

            public CachedTextMsg(User fromUser, string fromUserString, User toUser, string toUserString, bool fromPC, string message, DateTime timeReceived)
            {
                this.FromUser = fromUser;
                this.FromUserDisplayString = fromUserString;
                this.ToUser = toUser;
                this.ToUserDisplayString = toUserString;
                this.SentFromPC = fromPC;
                this.Message = message;
                this.TimeReceived = timeReceived;
            }
        }

        public event Action<UserKey, CachedTextMsg> MessageAdded;

        private const int MaxItemsForOneUser = 100;
        /// <summary>
        /// Each list runs oldest first: new messages are appended at the end and trimming removes
        /// from the front.
        /// </summary>
        private readonly Dictionary<UserKey, LinkedList<CachedTextMsg>> messages;

        public TextMessageCache()
        {
            this.messages = new Dictionary<UserKey, LinkedList<CachedTextMsg>>();
        }

        /// <summary>
        /// Returns a copy of the keys taken under the lock, so callers can enumerate it while
        /// messages are still being added.
        /// </summary>
        public IEnumerable<UserKey> GetUsersWithMessages()
        {
            lock (this.messages)
            {
                var keys = this.messages.Keys;
                var userArray = new UserKey[keys.Count];

                keys.CopyTo(userArray, 0);
                return userArray;
            }
        }

        public void AddMessage(CachedTextMsg msg)
        {
            if (msg == null) throw new ArgumentNullException("msg");

            UserKey key = null;
            lock (this.messages)
            {
                LinkedList<CachedTextMsg> msgList = null;

                // The "other" user for pc messages is the to user.  for emulator its the from user
                // This is because if the user texted the pc the cached message's from user information is empty.
                User otherUser = msg.SentFromPC ? msg.ToUser : msg.FromUser;
                // UserKey throws ArgumentNullException if the chosen user is null, and then
                // nothing is stored.
                key = new UserKey(otherUser);
                if (this.messages.ContainsKey(key)) msgList = this.messages[key];
                else
                {
                    msgList = new LinkedList<CachedTextMsg>();
                    this.messages[key] = msgList;                    
                }

                // The check runs before the add, so a full list drops its oldest entry and holds at
                // most MaxItemsForOneUser = 100 entries.
                if (msgList.Count >= TextMessageCache.MaxItemsForOneUser) msgList.RemoveFirst();
                msgList.AddLast(msg);
            }

            // Raised after the lock is released. The key passed is the one built for this message,
            // which equals the stored key.
            if (this.MessageAdded != null) this.MessageAdded(key, msg);
        }
    }
}
