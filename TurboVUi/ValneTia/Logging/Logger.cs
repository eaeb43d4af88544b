using System;

namespace ValneTia.Logging
{
    /// <summary>
    /// Static front of the logger the app sets with SetLogger; without one, every call does nothing.
    /// </summary>
    public static class Logger
    {
        private static ILogger logger;

        public static void SetLogger(ILogger newLogger)
        {
            logger = newLogger;
        }

        public static void Debug(string message)
        {
            logger?.Debug(message);
        }

        public static void Error(string message)
        {
            logger?.Error(message);
        }

        public static void Exception(Exception ex)
        {
            logger?.Exception(ex);
        }
    }
}
