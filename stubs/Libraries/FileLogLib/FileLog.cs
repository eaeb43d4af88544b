// Stand-in for the FileLogLib library (not served by any registry): appends each line to a log file.
using System;
using System.IO;

namespace FileLogLib
{
    public static class FileLog
    {
        private static readonly object sync = new object();

        private static readonly string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FileLog.log");

        public static void Error(string message)
        {
            lock (sync) File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " ERROR " + message + Environment.NewLine);
        }
    }
}
