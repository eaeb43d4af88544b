/*
 * Implements ILogger by discarding everything. Each shorter overload forwards to a longer one with
 * an empty name, and the longest overloads, Exception and Flush all have empty bodies.
 */
using System;
using ValneTia.Logging;

namespace TurboVUiAppController
{
    public class FilterLogger : ILogger
    {
        public FilterLogger()
        { 
        }

        public void Debug(string message)
        {
            Debug("", message);
        }
        public void Debug(string name, string message)
        {
            Debug(name, message, true);
        }
        public void Debug(string name, string message, bool showOutput)
        {}

        public void Warning(string message)
        {
            Warning("", message);
        }
        public void Warning(string name, string message)
        {}

        public void Exception(Exception ex)
        {}

        public void Error(string message)
        {
            Error("", message);
        }
        public void Error(string name, string message)
        {}

        public void Flush()
        {}

        /// <summary>
        /// Stored but never read by this class.
        /// </summary>
        public string Path { get; set; }
    }
}
