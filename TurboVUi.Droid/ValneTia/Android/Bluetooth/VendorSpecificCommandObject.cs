/*
 * Parses the extras of a vendor-specific headset event broadcast into a command, a command type,
 * the sending device and a list of arguments, and can render them as a pseudo AT command line. The
 * constructor reads the argument list first and then the single-valued fields. Each parse swallows
 * its own errors, so a malformed bundle yields empty or default values instead of throwing.
 * IsValid tells whether the essential fields were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.OS;

namespace ValneTia.Android.Bluetooth
{
    public class VendorSpecificCommandObject
    {
        private string _command;
        public string Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Stays -1 unless parsed, so a missing type fails IsValid and gives an empty
        /// CommandTypeName.
        /// </summary>
        private int _commandType = -1;
        public int CommandType
        {
            get { return _commandType; }
        }

        public string CommandTypeName
        {
            get
            {
                string retVal = "";
                // Unknown types, including the -1 default, give an empty string.
                switch ((AtCommand)CommandType)
                {
                    case AtCommand.Action:
                        retVal = "Action";
                        break;
                    case AtCommand.Basic:
                        retVal = "Basic";
                        break;
                    case AtCommand.Read:
                        retVal = "Read";
                        break;
                    case AtCommand.Set:
                        retVal = "SET";
                        break;
                    case AtCommand.Test:
                        retVal = "Test";
                        break;
                    default:
                        break;

                }
                return retVal;
            }
        }


        private BluetoothDevice _device;
        public BluetoothDevice Device
        {
            get { return _device; }
        }


        private List<string> _eventArgs;
        public List<string> EventArgs
        {
            get { return _eventArgs; }
        }

        public string EventArgsAsCSV
        {
            get
            {
                string csv = "";

                // Joins without spaces, e.g. arguments "3" and "1" give "3,1"; an empty list gives
                // "".
                foreach (string line in _eventArgs)
                {
                    if (csv.Length > 0) csv += ",";
                    csv += line;
                }

                return csv;
            }
        }



        public VendorSpecificCommandObject(Bundle bundle)
        {
            _eventArgs = getEventArgsFromBundle(bundle);
            getFromBundle(bundle);
        }

        private List<string> getEventArgsFromBundle(Bundle bundle)
        {
            List<string> retVal = new List<string>();


            try
            {
                // A missing key makes eventargs null, so ToArray throws and the catch returns the
                // empty list.
                var eventargs = (Java.Util.ArrayList)bundle.Get("android.bluetooth.headset.extra.VENDOR_SPECIFIC_HEADSET_EVENT_ARGS");
                var eventargsArray = eventargs.ToArray();

                if (eventargsArray != null)
                {
                    foreach (var item in eventargsArray)
                    {
                        // Only Java strings and integers are kept, integers as decimal text;
                        // elements of other types are dropped.
                        if (item.GetType() == typeof(Java.Lang.String))
                        {
                            string line = (string)(Java.Lang.String)item;
                            retVal.Add(line);
                        }

                        if (item.GetType() == typeof(Java.Lang.Integer))
                        {
                            int i = (int)(Java.Lang.Integer)item;
                            retVal.Add(i.ToString());
                        }
                    }
                }
            }
            catch
            {
            }


            return retVal;
        }




        private void getFromBundle(Bundle bundle)
        {
            try
            {
                // Copies every extra into a dictionary, then picks out the three known keys; all
                // other keys are ignored.
                var dict = bundle.KeySet().ToDictionary(key => key, key => bundle.Get(key));

                foreach (var key in dict.Keys)
                {
                    // The per-key try means a value of the wrong type leaves only that field at
                    // its default.
                    try
                    {
                        switch (key)
                        {
                            case "android.bluetooth.headset.extra.VENDOR_SPECIFIC_HEADSET_EVENT_CMD":
                                _command = (string)(Java.Lang.String)dict[key];
                                break;
                            case "android.bluetooth.headset.extra.VENDOR_SPECIFIC_HEADSET_EVENT_CMD_TYPE":
                                _commandType = (int)(Java.Lang.Integer)dict[key];
                                break;
                            case "android.bluetooth.device.extra.DEVICE":
                                _device = (BluetoothDevice)dict[key];
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        public bool IsValid
        {
            get
            {
                // CommandType must be positive, so a type of 0 is invalid as well as the -1
                // default.
                return Device != null && !string.IsNullOrEmpty(Command) && CommandType > 0;
            }
        }

        public String ToPseudoATCommandString()
        {
            // E.g. command "+CMD", type Set and arguments "3" and "1" give "AT+CMD SET 3,1".
            return $"AT{Command} {CommandTypeName} {EventArgsAsCSV}";
        }
    }
}
