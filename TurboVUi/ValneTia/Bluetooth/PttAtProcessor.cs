/*
 * Assembles AT command text that arrives byte by byte or in chunks, and turns recognized
 * push-to-talk, button and volume strings into events. Characters build up in _currentCommand
 * under a lock, and a carriage return or line feed flushes them. Once more than five characters
 * are buffered, each byte also triggers a pattern check, so a known command fires without waiting
 * for the line end. Matched or over-long text is reported through OnDeviceSentATCommand, and PTT
 * presses and releases also raise OnPTTDown or OnPTTUp with "1" or "2". With RecordPttEvents on,
 * CommandDebugHistory collects every appended fragment and a '|' for each reset.
 */
using System;
using System.Linq;

namespace ValneTia.Bluetooth
{
    public class PttAtProcessor
    {
        public event EventHandler<string> OnDeviceSentATCommand;
        public event EventHandler<string> OnPTTDown;
        public event EventHandler<string> OnPTTUp;

        public string CommandDebugHistory { get { return _commandDebugHistory;  } }
        public bool RecordPttEvents { get; set; } = false;

        /// <summary>
        /// Guards _currentCommand. processCommand calls tryProcessCommand while already holding
        /// this lock; Monitor locks are re-entrant, so the same thread takes it again without
        /// blocking.
        /// </summary>
        private object CurrentCommandLock = new object();

        private string _commandDebugHistory = "";

        private string _currentCommand = "";

        bool plantronicsPTTToggleInitialized = false;
        bool plantronicsPTTToggle = false;

        private void AddToCommand(char commandAddition)
        {
            AddToCommand(commandAddition.ToString());
        }
        private void AddToCommand(string commandAddition)
        {
            // The buffer grows without any length limit and shrinks only through resetCommand.
            _currentCommand += commandAddition;
            if (RecordPttEvents)
            {
                _commandDebugHistory += commandAddition;
            }
        }

        private void resetCommand()
        {
            _currentCommand = "";
            if (RecordPttEvents)
            {
                // '|' marks each command boundary in the debug history, for example "AT+PTT=P|".
                _commandDebugHistory+= "|";

            }
        }

        public void AddAtCommandText( string commandText)
        {
            // Null or empty text is ignored. Any other text is appended and flushed at once, so a
            // chunk counts as a whole line even without a line ending.
            if (!String.IsNullOrEmpty(commandText))
            {
                lock (CurrentCommandLock)
                {
                    AddToCommand(commandText);
                    processCommand();
                }
            }
        }

        public void AddAtCommandByte(int byteValue)
        {
            // Exceptions raised while handling the byte, including any thrown by event handlers
            // during the flush, are caught and discarded below.
            try
            {
                // Negative values add nothing, but the length check below still runs.
                if (byteValue >= 0)
                {
                    // CR and LF both end a command. A CR LF pair therefore flushes twice; the
                    // second flush finds the buffer empty, reports nothing, and adds one more '|'
                    // when recording.
                    if (byteValue == 0x0D || byteValue == 0x0A)
                    {
                        processCommand();
                    }
                    else
                    {
                        lock (CurrentCommandLock)
                        {
                            // Each value becomes one char with the same code; no multi-byte
                            // decoding is done.
                            AddToCommand((char)byteValue);
                        }
                    }
                }

                // hack to immediately detect specified commands for imidiate response, otherwise using trimmed at the carriage return
                if (_currentCommand.Length > 5)
                {
                    tryProcessCommand();
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        private void ReportCommand(object sender, string Message)
        {
            // Handlers run on the caller's thread, with the lock on _currentCommand held.
            if (OnDeviceSentATCommand != null)
            {
                OnDeviceSentATCommand(this, Message);
            }
        }

        private void processCommand()
        {
            // The pattern check runs first, so a recognized command is reported in its translated
            // form and cleared, and whatever text is left is reported raw. For example, "AT+PTT=P"
            // reports only "PTT DOWN", while "AT+CIND?" is reported exactly as typed.
            tryProcessCommand();
            lock(CurrentCommandLock)
            {
                if (!String.IsNullOrWhiteSpace(_currentCommand))
                {
                    ReportCommand(this, _currentCommand);
                }
                resetCommand();
            }
        }

        private void tryProcessCommand()
        {
            lock (CurrentCommandLock)
            {
                bool commandProcessed = false;
                try
                {
                    // Responses containing device friendly name, manufacturer name or model number are too long commands
                    string trimmed = _currentCommand.Trim();
                    // Text longer than 25 characters after trimming is reported as it stands and
                    // cleared, without pattern matching.
                    if (trimmed.Length > 25)
                    {
                        commandProcessed = true;
                        ReportCommand(this, trimmed);
                    }
                    else
                    {
                        // All responses are at least 6 characters long, so filtering the response for "+" will get candidated commands
                        if (trimmed.Length > 5)
                        {
                            // The blocks run in order, and each later one is skipped once
                            // commandProcessed is set, so earlier checks win. "+PTTS=P" does not
                            // contain "+PTT=", so the two PTT channels cannot be confused.
                            if (!commandProcessed && trimmed.Contains("+PTT="))
                            {
                                // Press and release are told apart by the letter after '=': P for
                                // press, R for release.
                                if (trimmed.Contains("+PTT=P"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "PTT DOWN");

                                    if (OnPTTDown != null)
                                    {
                                        // The string argument names the PTT channel: "1" for +PTT
                                        // here, and "2" for +PTTS below.
                                        OnPTTDown(this, "1");
                                    }
                                }
                                if (!commandProcessed && trimmed.Contains("+PTT=R"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "PTT UP");
                                    if (OnPTTUp != null)
                                    {
                                        OnPTTUp(this, "1");
                                    }
                                }
                            }
                            if (!commandProcessed && trimmed.Contains("+PTTS="))
                            {
                                if (trimmed.Contains("+PTTS=P"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "PTT2 DOWN");
                                    if (OnPTTDown != null)
                                    {
                                        OnPTTDown(this, "2");
                                    }
                                }
                                if (!commandProcessed && trimmed.Contains("+PTTS=R"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "PTT2 UP");
                                    if (OnPTTUp != null)
                                    {
                                        OnPTTUp(this, "2");
                                    }
                                }
                            }
                            if (!commandProcessed && trimmed.Contains("+PTTB1="))
                            {
                                if (trimmed.Contains("+PTTB1=P"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "LEFT BUTTON DOWN");
                                }
                                if (trimmed.Contains("+PTTB1=R"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "LEFT BUTTON UP");
                                }
                            }
                            if (!commandProcessed && trimmed.Contains("+PTTB2="))
                            {
                                if (trimmed.Contains("+PTTB2=P"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "RIGHT BUTTON DOWN");
                                }
                                if (!commandProcessed && trimmed.Contains("+PTTB2=R"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "RIGHT BUTTON UP");
                                }
                            }
                            if (!commandProcessed && trimmed.Contains("+PTTE="))
                            {
                                if (trimmed.Contains("+PTTE=P"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "ALERT BUTTON DOWN");
                                }
                                if (!commandProcessed && trimmed.Contains("+PTTE=R"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "ALERT BUTTON UP");
                                }
                            }

                            if (!commandProcessed && trimmed.Contains("+VGS="))
                            {
                                if (trimmed.Contains("+VGS=U"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "VOLUME UP");
                                }
                                if (!commandProcessed && trimmed.Contains("+VGS=D"))
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "VOLUME DOWN");
                                }
                                // Only a trimmed length of exactly 9 counts, as in "AT+VGS=07",
                                // where characters 7 and 8 give the reported "07".
                                if (!commandProcessed && trimmed.Contains("AT+VGS=") && trimmed.Length == 9)
                                {
                                    commandProcessed = true;
                                    ReportCommand(this, "VOLUME SET TO " + trimmed.Substring(7, 2));
                                }
                            }
                        }
                    }
                }
                catch
                {

                }

                // Clearing only on a match lets unrecognized text keep growing until a later
                // pattern matches, the text passes 25 characters, or a line end flushes it.
                if (commandProcessed)
                {
                    resetCommand();
                }

            }   // end lock
        }
    }
}
