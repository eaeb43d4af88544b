/*
 * Runs one received packet through a snapshot of registered message handlers as a queued task
 * item. The constructor captures the sender, packet and handler collection, and Cancel only sets a
 * flag that AsyncProcessTask checks once before it starts. AsyncProcessTask copies the handlers
 * under a lock on the collection, then calls each one in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValneTia.Tasks;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Logging;

namespace DrabeLio.Core.IO.MessageDispatcher
{
    class CallbackTask : ITaskItem
    {
        private object sender;

        private Packet packet;

        private IEnumerable<MessageHandleBase> callbacks;

        protected bool IsCanceled { get; set; }

        public CallbackTask(object sender, Packet packet, IEnumerable<MessageHandleBase> callbacks)
        {
            this.IsCanceled = false;
            
            this.sender = sender;
            this.packet = packet;
            this.callbacks = callbacks;
        }

        public void Cancel()
        {
            this.IsCanceled = true;
        }

        public void AsyncProcessTask()
        {
            MessageHandleBase[] cb = null;
            // A task cancelled while it waited in the queue runs no handler.
            if (this.callbacks != null && !this.IsCanceled)
            {
                // The copy is taken while holding the collection's lock, so the loop below works
                // on a fixed array and not on the live collection.
                lock (this.callbacks)
                {
                    cb = this.callbacks.ToArray();
                }

                if (cb != null)
                {
                    foreach (var callback in cb)
                    {
                        // Each handler has its own try, so a handler that throws is logged and the
                        // remaining handlers still run.
                        try
                        {
                            if (callback != null && sender != null && packet != null)
                            {
                                callback.Call(sender, packet);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                            Logger.Error(ex.ToString());
                        }
                    }
                }
            }
        }
    }
}
