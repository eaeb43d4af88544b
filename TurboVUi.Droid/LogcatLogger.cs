/*
 * Sends debug, warning and error messages to Android logcat, using the name as the tag; the
 * one-argument overloads pass an empty tag. Exceptions are not written to logcat but are reported
 * to App Center Crashes.
 */
using System;
using Android.Util;
using ValneTia.Logging;
using Microsoft.AppCenter.Crashes;

namespace Droid
{
	public class LogcatLogger : ILogger
	{
		public string Path { get; set; }

		public void Debug(string message)
		{
			Debug("", message);
		}

		public void Debug(string name, string message)
		{
			Debug(name, message, true);
		}

		public void Debug(string name, string message, bool showConsole)
		{
			Log.Debug(name, message);
		}

		public void Warning(string message)
		{
			Warning("", message);
		}

		public void Warning(string name, string message)
		{
			Log.Warn(name, message);
		}

		public void Exception(Exception ex)
		{
			Crashes.TrackError(ex);
		}

		public void Error(string message)
		{
			Error("", message);
		}

		public void Error(string name, string message)
		{
			Log.Error(name, message);
		}

		public void Flush()
		{
		}
	}
}
