using System;

using DrabeLio.Core.ApplicationModels.PacketStructure;

namespace DrabeLio.Core.IO.MessageDispatcher
{    
    /// <summary>
    /// The untyped base lets handlers for different T share one list. The typed cast happens in
    /// Call.
    /// </summary>
    abstract public class MessageHandleBase
    {        
        /// <summary>
        /// Whether the callback should be called asynchronously.        
        /// </summary>
        public bool CallAsync { get; private set; }

        /// <summary>
        /// Creates a message handler for an ObjectSocket's list of callbacks.
        /// </summary>
        /// <param name="callAsync">Whether the callback should be called asynchronously.</param>
        public MessageHandleBase(bool callAsync) 
        {
            // MessageHandle and the dispatcher default this to true when no value is given.
            CallAsync = callAsync;
        }

        /// <summary>
        /// When called, passes both the sender and the packet's payload to the callback, if it exists.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="packet">The packet.</param>
        public abstract void Call(Object sender, Packet packet);
    }
}
