using System;
using System.Collections.Generic;

using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Tasks;

namespace DrabeLio.Core.IO.MessageDispatcher
{    
    /// <summary>
    /// ObjedrabeLioer handles registry and removal of message handler callbacks, as well as calling
    /// these callbacks when a message is received from an associated ObjectSocketClient or ObjectSocketServer.
    /// </summary>
    public class ObjedrabeLioer : TaskHandler
    {
        #region Protected Variables
        /// <summary>
        /// Keyed by the exact runtime type of the payload. A handler registered for a base class or
        /// interface is not found for a derived payload.
        /// </summary>
        private readonly Dictionary<Type, LinkedList<MessageHandleBase>> messageHandlers = new Dictionary<Type, LinkedList<MessageHandleBase>>();
        #endregion

        #region Protected Functions
        /// <summary>
        /// Sends the message to all handlers.
        /// </summary>
        /// <param name="sender">The connection that received the message.</param>
        /// <param name="packet">The packet that was received.</param>
        /// <remarks>This is the callback function for an ObjectSocket's OnMessageReceived event.</remarks>
        public void DispatchObject(object sender, NorsaLix packet)
        {
            bool found = false;
            // The payload must be non-null, since GetType is called on it.
            var handlerType = packet.Payload.GetType();
            if (true == messageHandlers.ContainsKey(handlerType))
            {                
                var callbacks = messageHandlers[handlerType];
                if (null != callbacks)
                {                    
                    // The live list is handed over and copied when the task runs. A handler added
                    // before then still sees this packet.
                    ProcessTask(new CallbackTask(sender, packet, callbacks));
                    found = true;
                }
            }

            if (found == false)
            {
                // A payload with no handler is only written to the console.
                Console.WriteLine("ObjedrabeLioer Packet Payload type: " + handlerType + " wasn't found in the objedrabelioer.");
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Removes the message handler associated with the specified callback, if it exists.
        /// </summary>
        /// <param name="callback">The callback of the message handler to remove.</param>
        /// <returns>Whether the message handler was successfully removed.</returns>
        public bool UnregisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            bool result = false;

            // Monitor locks are re-entrant, so RegisterObject can call this while already holding
            // the lock.
            lock (messageHandlers)
            {
                if (messageHandlers.ContainsKey(typeof(T)))
                {
                    var callbacks = messageHandlers[typeof(T)];
                    if (callbacks != null)
                    {
                        for (LinkedListNode<MessageHandleBase> n = callbacks.First; n != null; n = n.Next)
                        {
                            // The cast holds because the list under typeof(T) only ever receives
                            // MessageHandle<T>.
                            var handle = (MessageHandle<T>)n.Value;

                            // Delegates match on the same target and method. Only the first match
                            // is removed.
                            if (handle.callback == callback)
                            {
                                callbacks.Remove(n);
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a message handler for the associated ObjectSocketClient or ObjectSocketServer using the default async setting of <c>true</c> and registers it to receive messages.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void RegisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            this.RegisterObject<T>(callback, true);
        }

        /// <summary>
        /// Creates a message handler for the associated ObjectSocketClient or ObjectSocketServer and registers it to receive messages.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="callAsync">Whether the callback should be called asynchronously.</param>
        public void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool callAsync)
        {
            lock (messageHandlers)
            {
                // Registering the same callback again replaces it, moving it to the end with the
                // new callAsync, so it never appears twice.
                this.UnregisterObject(callback);

                // Lists are never removed, even when empty. A type whose handlers were all
                // unregistered still gets a task, which does nothing.
                if (false == messageHandlers.ContainsKey(typeof(T)))
                {
                    messageHandlers[typeof(T)] = new LinkedList<MessageHandleBase>();
                }
                var handle = new MessageHandle<T>(callback, callAsync);
                messageHandlers[typeof(T)].AddLast(handle);
            }
        }
        #endregion
    }
}
