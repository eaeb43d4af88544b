using System;

namespace TurboVUiAppController
{
    /// <summary>
    /// Extends IDisposable, so callers can release a store with using as well as Close.
    /// </summary>
    public interface IKeyValueStorage : IDisposable
    {
        /// Check if key exists in storage
        bool HasKey(string key);

        /// <summary>
        /// Get stored value
        /// </summary>
        string Get(string key);

        /// <summary>
        /// Put value with specific key
        /// </summary>
        void Put(string key, string value);
        void Close();


    }
    public interface IKeyValueStorageFactory
    {
        /// <summary>
        /// Opens the store at the given path; each call returns a storage that its caller owns and
        /// must dispose.
        /// </summary>
        IKeyValueStorage Open(string path);
    }
}
