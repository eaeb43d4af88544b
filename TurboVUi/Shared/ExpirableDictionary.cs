/*
 * Maps keys to values that each drop out after their own lifespan. Each entry lives in an
 * ExpirableListItemContainer whose timer calls ExpireItem. That method raises OnItemExpired, which
 * can veto removal through its ref flag, and then removes the entry only if the same container is
 * still stored under the key. All access locks on the instance, and replacing or removing an entry
 * disposes its container so its timer stops.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public class ExpirableDictionary<K, V>
    {
        private Dictionary<K, ExpirableListItemContainer<K, V>> dictionary = new Dictionary<K, ExpirableListItemContainer<K, V>>();

        public event OnItemExpireDel<K, V> OnItemExpired;

        public ExpirableDictionary()
        { }

        public void Clear()
        {
            lock (this)
            {
                // Disposes each container before clearing, so no timer fires for an entry that is
                // gone.
                foreach (var container in dictionary.Values) container.Dispose();
                dictionary.Clear();
            }
        }

        public K[] GetKeys()
        {
            lock (this)
            {
                // Returns a snapshot array, so callers can iterate it while the dictionary
                // changes.
                return new List<K>(dictionary.Keys).ToArray();
            }
        }
        public V[] GetValues()
        {
            lock (this)
            {
                var list = new List<V>();
                foreach (var container in dictionary.Values)
                {
                    list.Add(container.Value);
                }
                return list.ToArray();
            }
        }
        public int Count()
        {
            lock (this)
            {
                return dictionary.Count;
            }
        }

        /// <summary>
        /// An existing entry for the key is disposed and replaced, so the old timer can't expire
        /// the new value. The lifespan counts from this call. The second removal inside the lock
        /// covers an entry added by another thread between the check and the lock.
        /// </summary>
        public void AddItem(K key, V value, TimeSpan itemLifeSpan)
        {
            if (ContainsKey(key))
            {
                RemoveItem(key);
            }

            var itemContainer = new ExpirableListItemContainer<K, V>(key, value, itemLifeSpan, ExpireItem);
            lock (this)
            {
                RemoveItem_Internal(key);
                dictionary.Add(key, itemContainer);
            }
        }

        /// <summary>
        /// Restarts an existing entry's countdown with the new lifespan; a missing key is ignored.
        /// </summary>
        public void ResetItemLifeSpan(K key, TimeSpan itemLifeSpan)
        {
            lock (this)
            {
                if (ContainsKey(key))
                {
                    var container = dictionary[key];
                    container.ResetLifeSpan(itemLifeSpan);
                }
            }
        }
        public bool ContainsKey(K key)
        {
            lock (this)
            {
                return dictionary.ContainsKey(key);
            }
        }
        /// <summary>
        /// A missing key yields default(V), so it can't be told apart from a stored default value.
        /// </summary>
        public V GetValue(K key)
        {
            lock (this)
            {
                if (ContainsKey(key))
                {
                    return dictionary[key].Value;
                }
            }
            return default(V);
        }
        public void RemoveItem(K key)
        {
            RemoveItem_Internal(key);
        }
        private void RemoveItem_Internal(K key)
        {
            lock (this)
            {
                if (ContainsKey(key))
                {
                    dictionary[key].Dispose();
                    dictionary.Remove(key);
                }
            }
        }

        /// <summary>
        /// Runs on the container's timer thread. The handler is called outside the lock. If remove
        /// stays true, the entry is removed only when the stored container is this one, so an entry
        /// replaced meanwhile by AddItem survives. If the handler clears the flag, the entry stays
        /// with a stopped timer until it is reset or removed.
        /// </summary>
        private void ExpireItem(ExpirableListItemContainer<K, V> itemContainer)
        {
            if (itemContainer != null)
            {
                bool remove = true;
                if (OnItemExpired != null)
                {
                    OnItemExpired(itemContainer.Key, itemContainer.Value, ref remove);
                }

                lock (this)
                {
                    if (remove && dictionary.TryGetValue(itemContainer.Key, out var current) && current == itemContainer)
                    {
                        RemoveItem_Internal(itemContainer.Key);
                    }
                }
            }
        }
    }
}
