/*
 * Routes received packets to callbacks registered per payload type. Registration keeps a list of
 * handles for each type, and dispatch looks up the exact runtime type of the packet payload, so a
 * callback registered for a base type does not see derived payloads. Handles with CallAsync true
 * are invoked inline on the dispatching thread, and the rest are bundled into one CallbackTask
 * queued on the callback queue. Each list is copied under its own lock before any call, so
 * callbacks may register or unregister during dispatch without changing the current pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DrabeLio.Core.ApplicationModels.PacketStructure;

using ValneTia.Tasks;

namespace DrabeLio.Core.IO.MessageDispatcher
{
    public class ObjectDispatcher : IDisposable
    {
        private bool isDisposed = false;

        /// <summary>
        /// Disposed together with the dispatcher. After Dispose, every public method throws
        /// ObjectDisposedException.
        /// </summary>
        protected readonly CallbackQueue threadPool;

        private Dictionary<Type, List<MessageHandleBase>> registeredCallbacks = new Dictionary<Type, List<MessageHandleBase>>();

        public ObjectDispatcher()
        {
            threadPool = new CallbackQueue();
        }
        
		/// <summary>
		/// Sets the flag to true, which means the callback runs inline in DispatchObject.
		/// </summary>
		public void RegisterObject<T>(OnReceiveMessageDel<T> callback) 
		{
			if (isDisposed)
				throw new ObjectDisposedException("ObjectDispatcher");
			
			RegisterObject(callback, true);
		}
				
        public void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool callAsync)
        {
			if (isDisposed)
				throw new ObjectDisposedException("ObjectDispatcher");
			
			if (callback == null)
				throw new ArgumentNullException("callback");
			
            Type objectType = typeof(T);

            List<MessageHandleBase> callbacks;
            // The dictionary lock covers only lookup and insertion; the list itself is guarded by
            // its own lock below.
            lock (registeredCallbacks) {
                if(registeredCallbacks.ContainsKey(objectType)) {
                    callbacks = registeredCallbacks[objectType];
                } else {
                    callbacks = new List<MessageHandleBase>();
                    registeredCallbacks.Add(objectType, callbacks);
                }
            }

            lock(callbacks) {
                // Registering the same delegate twice adds two handles, so it is called twice per
                // packet and needs two unregister calls.
                callbacks.Add(new MessageHandle<T>(callback, callAsync));
            }
        }

        public bool UnregisterObject<T>(OnReceiveMessageDel<T> callback)
        {
			if (isDisposed)
				throw new ObjectDisposedException("ObjectDispatcher");
			
			if (callback == null)
				throw new ArgumentNullException("callback");
			
            Type handleType = typeof(T);

            if(registeredCallbacks.ContainsKey(handleType)){
                List<MessageHandleBase> registeredHandles = registeredCallbacks[handleType];
                
                lock (registeredHandles) {
                    // Matches by delegate equality and removes only the first match. The method
                    // returns false when the type or the callback is not registered.
                    MessageHandle<T> existing = registeredHandles.OfType<MessageHandle<T>>().FirstOrDefault(s => s.callback == callback);
                    if (existing != null) {
                        registeredHandles.Remove(existing);
                        return true;
                    }
                }

            }

            return false;
        }
       
		public void DispatchObject(object sender, Packet packet)
        {
			if (isDisposed)
				throw new ObjectDisposedException("ObjectDispatcher");
			
			if (packet == null)
				throw new ArgumentNullException("packet");
			
            Type handleType = packet.Payload.GetType();

            if(registeredCallbacks.ContainsKey(handleType))
            {
                List<MessageHandleBase> registeredHandles = registeredCallbacks[handleType];

                MessageHandleBase[] handles;
                lock (registeredHandles) handles = registeredHandles.ToArray();
                MessageHandleBase[] synchronousHandles = handles.Where(s => s.CallAsync).ToArray();

                // If an inline handle throws, the exception is logged and rethrown, so later
                // inline handles are skipped and the task below is never queued.
                foreach (MessageHandleBase handle in synchronousHandles) {
                    try {
                        handle.Call(sender, packet);
                    } 
                    catch (Exception e) {
                        ValneTia.Logging.Logger.Exception(e);
                        throw e;
                    }
                }

                // Queued even when no handle has the flag set to false, in which case the task
                // carries an empty array.
                CallbackTask task = new CallbackTask(sender, packet, handles.Where(s => !s.CallAsync).ToArray());
                threadPool.QueueUserWorkItem(task, null);
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    threadPool.Dispose();
                }
            }

            this.isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
