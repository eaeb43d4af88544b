using System;
using System.Linq;

using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Logging;

namespace DrabeLio.Core.IO.MessageDispatcher
{    
    /// <summary>
    /// Typed handler. It checks the payload is a T before the callback is invoked.
    /// </summary>
    public class MessageHandle<T> : MessageHandleBase
    {
        /// <summary>
        /// Callback functor.
        /// </summary>
        public readonly OnReceiveMessageDel<T> callback;

        /// <summary>
        /// Creates a message handler for an ObjectSocket's list of callbacks using  <c>true</c> for <c>callAsync</c>.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <exception cref="ArgumentNullException">Null callback.</exception>
        public MessageHandle(OnReceiveMessageDel<T> callback) : this(callback, true) { }

        /// <summary>
        /// Creates a message handler for an ObjectSocket's list of callbacks.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="callAsync">Whether the callback should be called asynchronously.</param>
        /// <exception cref="ArgumentNullException">Null callback.</exception>
        public MessageHandle(OnReceiveMessageDel<T> callback, bool callAsync) : base(callAsync)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            this.callback = callback;              
        }

        /// <summary>
        /// When called, passes both the connection and the packet's payload to the callback, if it exists.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="packet">The packet.</param>
        /// <exception cref="ArgumentException">Null packet, wrong payload type or missing header.</exception>
        public override void Call(Object connection, Packet packet)
        {
            try
            {
                if (packet == null)
                {
                    throw new ArgumentException("Received null packet.");
                }

                object payload = packet.Payload;
                // A packet with a null payload is skipped without calling the callback or
                // throwing.
                if (payload != null)
                {
                    // Uses is, so payloads deriving from or implementing T are accepted.
                    if (!(payload is T))
                    {
                        String payload_class_name = payload.GetType().FullName;
                        throw new ArgumentException("expected payload type " + typeof(T).FullName + " received type " + payload_class_name);
                    }

                    if (packet.Header == null)
                    {
                        throw new ArgumentException("Missing packet header.");
                    }

                    MessageReceivedArgs<T> message = new MessageReceivedArgs<T>((T)payload, packet.Header);
                    if (message == null)
                    {
                        throw new ArgumentException("Null message data generated from packet header and payload.");
                    }

                    if (callback != null)
                    {
                        // When true, the callback runs on another thread. When false, it runs on
                        // the dispatching thread.
                        if (CallAsync)
                            System.Threading.Tasks.Task.Run(() => this.callback(connection, message)) // Not calling back on the main thread is safer and more efficient.
                                .ContinueWith(t => Logger.Exception(t.Exception), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                        else
                            this.callback(connection, message);
                    }
                }
            }
            catch(Exception ex)
            {
                // Logged and rethrown. CallbackTask catches the error and logs it again, then
                // moves on to the next handler.
                Logger.Exception(ex);
                throw ex;
            }
        }        
    }
}
