/*
 * A plain data holder for one snapshot of system and process resource figures: CPU, memory,
 * threads, handles, pinned objects and available thread-pool threads.
 */
using System;

namespace Shared
{
    public class SystemStats
    {
        public float SystemCpu;
        public UInt64 SystemFreeMem;
        public float ProcessCpu;
        public UInt64 ProcessPrivUsedMem;
        public UInt64 ProcessGCUsedMem;
        public Int32 ProcessThreads;
        public Int32 ProcessHandles;
        public Int32 DotNetHandles;
        public Int32 DotNetPinnedObjects;
        public Int32 AvailableWorkerThreads;
        public Int32 AvailableCompletionPortThreads;
    }
}
