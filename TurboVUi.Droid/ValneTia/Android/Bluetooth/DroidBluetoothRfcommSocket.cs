/*
 * Runs one client RFCOMM connection to a device for a given service UUID and hands its incoming
 * data out one byte at a time. ConnectRfCommSocketAsClient creates the socket, starts ConnectAsync
 * and launches a dedicated thread running RfCommStart. That thread waits for the connect, raises
 * OnRfCommConnected, reads bytes until the socket drops or a stop is requested, and then raises
 * OnRfCommDisconnected. DisconnectFromRfcommSocket signals the thread through IsDisconnecting and
 * closes the stream and the socket. Starting is guarded by _rfCommThreadLock, so an instance runs
 * at most one reader thread at a time.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Android.App;
using Android.Content;
using Java.Util;
using ValneTia.Bluetooth;
using System.IO;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;

namespace ValneTia.Android.Bluetooth
{
    public class DroidBluetoothRfcommSocket : IDisposable
    {
        private BluetoothSocket _socket;
        /// <summary>
        /// UUID.FromString throws for a malformed string, so the constructor fails when given one.
        /// </summary>
        private UUID id;

        private string _uuid;
        private BluetoothDevice _device;
        private Thread rfCommSocketThread;
        private Task connectTask;
        Stream inputStream;
        /// <summary>
        /// This is the stop request that both loops in RfCommStart check. Each new reader thread
        /// clears it as its first step.
        /// </summary>
        private bool IsDisconnecting;

        /// <summary>
        /// True from the start of a connect until the reader thread's finally block runs. While it
        /// is true, a further connect call returns true without doing anything.
        /// </summary>
        private bool _isRfCommThreadStarted;
        private bool _isRfCommConnected;

        /// <summary>
        /// Only the client connect sets it, to false. Its value is copied into the IsServer field
        /// of every event raised.
        /// </summary>
        private bool _connectedAsServer;

        public event EventHandler<RfCommConnectionEventArgs> OnRfCommConnected;
        public event EventHandler<RfCommConnectionEventArgs> OnRfCommDisconnected;

        public event EventHandler<string> OnDebugMessage;
        public event EventHandler<int> OnByteRead;
        public bool IsRfCommConnected => _isRfCommConnected;

        private object _rfCommThreadLock = new object();

        public DroidBluetoothRfcommSocket(BluetoothDevice bluetoothDevice, string bluetoothServiceProtocolUuid)
        {
            _device = bluetoothDevice;
            _uuid = bluetoothServiceProtocolUuid;
            id = UUID.FromString(_uuid);
        }


        /// <summary>
        /// Returns true both when a connect is started and when a reader thread is already running.
        /// It returns false only when creating the socket, starting the connect or starting the
        /// thread throws, and that exception goes to Crashes.TrackError.
        /// </summary>
        public bool ConnectRfCommSocketAsClient()
        {
            bool ret = false;
            try
            {
                lock (_rfCommThreadLock)
                {
                    if (_isRfCommThreadStarted == false)
                    {
                        _socket = _device.CreateRfcommSocketToServiceRecord(id);
                        connectTask = _socket.ConnectAsync();
                        _isRfCommThreadStarted = true;
                        rfCommSocketThread = new Thread(RfCommStart);
                        rfCommSocketThread.Start();
                        _connectedAsServer = false;
                        if (OnDebugMessage != null)
                        {
                            OnDebugMessage(this, "RfComm Client ConnectAsync. Protocol:" + BluetoothServiceProtocol.getNameFromUuid(_uuid));
                        }
                    }
                }
                ret = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns true even when nothing was open. A disconnect event is raised from here only if
        /// a stream or socket existed and the reader thread is no longer alive; otherwise the
        /// reader thread raises its own.
        /// </summary>
        public bool DisconnectFromRfcommSocket()
        {
            try
            {
                bool oldIsConnected = false;

                IsDisconnecting = true;

                {
                    System.Diagnostics.Debug.Print("In DisconnectFromRfcommSocket");
                }

                // The short pause lets the reader loops see IsDisconnecting before the stream
                // under them is closed.
                Thread.Sleep(10);

                // Closing the stream and then the socket makes a blocked ReadByte on the reader
                // thread throw, which ends the read loop.
                if (inputStream != null)
                {
                    try
                    {
                        inputStream.Close();
                    } catch { }
                    oldIsConnected = true;

                    inputStream = null;
                }

                if (_socket != null)
                {
                    try
                    {
                        _socket.Close();
                    } catch { }
                    oldIsConnected = true;

                    {
                        System.Diagnostics.Debug.Print("Called _socket.Close");
                    }

                    _socket = null;
                }

                _isRfCommConnected = false;

                if (oldIsConnected == true)
                {
                    // The check and the event run on a pool thread, so the caller does not wait
                    // for subscribers. The reader thread's state is tested when the task runs, not
                    // when it is queued.
                    Task.Run(async () =>
                    {
                        if (OnRfCommDisconnected != null)
                        {
                            // if the communication thread crashed, make sure this is called as well.
                            // the race condition hasn't fired this event from the communication thread
                            if (rfCommSocketThread == null || rfCommSocketThread.IsAlive == false)
                            {
                                RfCommConnectionEventArgs ec = new RfCommConnectionEventArgs()
                                {
                                    Uuid = _uuid,
                                    IsServer = _connectedAsServer
                                };
                                OnRfCommDisconnected(this, ec);
                            }
                        }
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        private void RfCommStart()
        {
            bool wasRfCommConnected = false;

            try
            {
                IsDisconnecting = false;
                // Polls every 100 ms until connected, or until the connect fails, the socket is
                // cleared or a disconnect is requested.
                while (_socket != null && _socket.IsConnected == false && IsDisconnecting == false && !connectTask.IsFaulted)
                {
                    {
                        System.Diagnostics.Debug.Print("Waiting for _socket.IsConnected to connect");
                    }

                    Thread.Sleep(100);
                }

                // A failed connect, or a socket cleared while waiting, throws here and the catch
                // below handles it; no connected event was raised, so no disconnect event follows.
                if (connectTask.IsFaulted) throw connectTask.Exception.InnerException;
                inputStream = _socket.InputStream;

                if (_socket != null)
                {
                    // If a stop was requested during the wait, the thread ends here without
                    // raising any event.
                    if (_socket.IsConnected == true && IsDisconnecting == false)
                    {
                        {
                            System.Diagnostics.Debug.Print("RfComm connected to server");
                        }

                        if (OnDebugMessage != null)
                        {
                            OnDebugMessage(this, "RfComm socket connected. Protocol:" + BluetoothServiceProtocol.getNameFromUuid(_uuid));
                        }
                        wasRfCommConnected = true;

                        _isRfCommConnected = true;

                        if (OnRfCommConnected != null)
                        {
                            RfCommConnectionEventArgs ec = new RfCommConnectionEventArgs()
                            {
                                Uuid = _uuid,
                                IsServer = _connectedAsServer
                            };
                            OnRfCommConnected(this, ec);
                        }

                        // Each byte is delivered synchronously on this thread, so a slow
                        // OnByteRead handler delays the next read.
                        while (_socket != null && _socket.IsConnected == true && IsDisconnecting == false)
                        {
                            try
                            {
                                int b = inputStream.ReadByte();
                                if (OnByteRead != null)
                                {
                                    OnByteRead(this, b);
                                }
                            }
                            catch (Exception ex)
                            {
                                // This closed-socket message means the remote end dropped the link:
                                // it produces a reset hint, and as the socket still reports
                                // connected until it is closed here, the loop ends after the pause
                                // and reports the disconnect.
                                if (ex.Message == "Java.IO.IOException: bt socket closed, read return: -1" || ex.Message == "bt socket closed, read return: -1")
                                {
                                    if (OnDebugMessage != null)
                                    {
                                        OnDebugMessage(this, "Please reset Aina ptt device.  Press both arrow buttons, PTT1 and PTT2 for 6 seconds.");
                                    }
                                    IsDisconnecting = true;
                                }
                                else
                                {
                                    // Any other read error leaves the loop and goes to the outer
                                    // catch. That catch raises the disconnect event carrying the
                                    // error message.
                                    throw ex;
                                }
                                Thread.Sleep(100);
                            }
                        }

                        // On a normal loop exit the flag is cleared and the disconnect event is
                        // raised once. Resetting wasRfCommConnected keeps the catch block from
                        // raising it a second time.
                        _isRfCommConnected = false;
                        if (wasRfCommConnected)
                        {
                            wasRfCommConnected = false;
                            if (OnRfCommDisconnected != null)
                            {
                                RfCommConnectionEventArgs ec = new RfCommConnectionEventArgs()
                                {
                                    Uuid = _uuid,
                                    IsServer = _connectedAsServer
                                };
                                OnRfCommDisconnected(this, ec);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (OnDebugMessage != null)
                {
                    OnDebugMessage(this, "RfComm socket exception: " + ex.Message);
                }
                _isRfCommConnected = false;

                // Only a thread that had raised the connected event reports the disconnect, with
                // ExceptionMessage filled in. Errors before that point produce only the debug
                // message.
                if (wasRfCommConnected)
                {
                    wasRfCommConnected = false;
                    if (OnRfCommDisconnected != null)
                    {
                        RfCommConnectionEventArgs ec = new RfCommConnectionEventArgs()
                        {
                            Uuid = _uuid,
                            IsServer = _connectedAsServer,
                            ExceptionMessage = ex.Message
                        };
                        OnRfCommDisconnected(this, ec);
                    }
                }
            }
            finally
            {
                // Clearing this on every exit path lets the same instance run
                // ConnectRfCommSocketAsClient again, which creates a new socket.
                _isRfCommThreadStarted = false;
            }
        }

        /// <summary>
        /// Releases the stream and socket without raising events or changing the connected flag.
        /// DroidBluetoothDevice calls DisconnectFromRfcommSocket before this.
        /// </summary>
        public void Dispose()
        {
            if (inputStream != null)
            {
                inputStream.Dispose();
                inputStream = null;
            }
            if (_socket != null)
            {
                _socket.Dispose();
                _socket = null;
            }
        }
    }
}
