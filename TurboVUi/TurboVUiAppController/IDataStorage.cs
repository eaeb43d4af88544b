/*
 * Stores an object under a path and reads it back as T.
 */
using System;

namespace TurboVUiAppController
{
    public interface IDataStorage
    {
        void Write(Object obj, String path);
        T Read<T>(String path);
    }
}
