/*
 * Sends text messages over an IConnectionManager session and records sent and received ones in a
 * TextMessageCache that callers read through CachedMessages. A sent message is cached when the
 * session delivers an OnSendTextMsg, not when SendText is called, and a received one when a
 * ReceiveTextMsg arrives. Each message is cached before the matching event is raised. Dispose
 * detaches the handlers once, after which SendText throws ObjectDisposedException.
 */
using System;
using DrabeLio.Core.Client;
using DrabeLio.Core.IO;

namespace DrabeLio.Core.Client.Managers {
    public class ClientTextManager : IDisposable {
        private readonly IConnectionManager sessionManager;
        /// <summary>
        /// Created once per manager and never replaced. Both message handlers append to it, and
        /// CachedMessages returns this same instance.
        /// </summary>
        private readonly TextMessageCache cachedMessages;

        public event TextMessageSentHandler TextMessageSent;
        public event TextMessageReceivedHandler TextMessageReceived;

        private bool isDisposed = false;

        public ClientTextManager(IConnectionManager sessionManager) {
            if (sessionManager == null)
                throw new ArgumentNullException("sessionManager");

            this.sessionManager = sessionManager;
            cachedMessages = new TextMessageCache();

            RegisterEvents();
        }

        public TextMessageCache CachedMessages {
            get {
                return cachedMessages;
            }
        }

        /// <summary>
        /// Sends a text message to the specified user.
        /// </summary>
        /// <param name="text">The text of the message.</param>
        /// <param name="user">The user to send the message to.</param>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="System.ObjectDisposedException" />
        public void SendText(string text, TurboVUi.User user) {
            // The disposed check runs before the argument checks, so a disposed manager throws
            // ObjectDisposedException even when the arguments are null.
            CheckNotDisposed();

            if (text == null)
                throw new ArgumentNullException("text");

            if (user == null)
                throw new ArgumentNullException("user");

            var msg = new TurboVUi.SendTextMsg(user, text);

            // Nothing is cached here. The message is added to the cache only when the session
            // reports it back as an OnSendTextMsg.
            sessionManager.Send(msg);
        }

        private void RegisterEvents() {
            sessionManager.ConnectionStatusChanged += sessionManager_ConnectionStatusChanged;

            sessionManager.RegisterObject<TurboVUi.AckTextMsg>(sessionManager_AckTextMsg, true);
            sessionManager.RegisterObject<TurboVUi.ReceiveTextMsg>(sesssionManager_ReceiveTextMsg, true);
            sessionManager.RegisterObject<TurboVUi.OnSendTextMsg>(sessionManager_OnSendMsg, true);
        }

        private void UnregisterEvents() {
            sessionManager.ConnectionStatusChanged -= sessionManager_ConnectionStatusChanged;

            sessionManager.UnregisterObject<TurboVUi.AckTextMsg>(sessionManager_AckTextMsg);
            sessionManager.UnregisterObject<TurboVUi.ReceiveTextMsg>(sesssionManager_ReceiveTextMsg);
            sessionManager.UnregisterObject<TurboVUi.OnSendTextMsg>(sessionManager_OnSendMsg);
        }

        private void sessionManager_ConnectionStatusChanged(object sender, ClientConnectionStatus status) {


        }

        protected void OnSendTextMessage(TurboVUi.OnSendTextMsg msg) {
            // Each entry stores sender and recipient with their display strings, the sender's
            // isClient flag, the text, and the message's own time rather than the local clock.
            cachedMessages.AddMessage(new TextMessageCache.CachedTextMsg(msg.fromUser, msg.fromUser.ToDisplayString(), msg.toUser, msg.toUser.ToDisplayString(), msg.fromUser.isClient, msg.text, msg.dateTime));

            if (TextMessageSent != null) {
                TextMessageSent(msg);
            }
        }

        protected void OnReceivedTextMessage(TurboVUi.ReceiveTextMsg msg) {
            // The recipient of a received message is recorded as a User built from 1 and "You",
            // with isClient false.
            cachedMessages.AddMessage(new TextMessageCache.CachedTextMsg(msg.user, msg.user.ToDisplayString(), new TurboVUi.User(1, "You"), "You", false, msg.text, msg.dateTime));

            if (TextMessageReceived != null) {
                TextMessageReceived(msg);
            }
        }


        #region Events

        private void sessionManager_OnSendMsg(object connection, MessageDispatcher.MessageReceivedArgs<TurboVUi.OnSendTextMsg> args) {
                OnSendTextMessage(args.Payload);
        }

        private void sesssionManager_ReceiveTextMsg(object connection, MessageDispatcher.MessageReceivedArgs<TurboVUi.ReceiveTextMsg> args) {
                OnReceivedTextMessage(args.Payload);
        }

        private void sessionManager_AckTextMsg(object connection, MessageDispatcher.MessageReceivedArgs<TurboVUi.AckTextMsg> args) {
        }

        #endregion

        private void CheckNotDisposed() {
            if (isDisposed)
                throw new ObjectDisposedException("ClientTextManager");
        }

        /// <summary>
        /// isDisposed guards the method, so a second call does not unregister the handlers again.
        /// </summary>
        public void Dispose() {
            if (!isDisposed) {
                UnregisterEvents();

                isDisposed = true;
            }
        }
    }
}
