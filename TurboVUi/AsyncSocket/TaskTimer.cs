/*
 * Declares TaskTimerDelegate, an internal delegate taking no arguments and returning nothing.
 */
using System.Net.Sockets;
using System.Collections.Concurrent;

namespace AsyncSocket
{
	internal delegate void TaskTimerDelegate();
}
