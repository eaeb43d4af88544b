/*
 * Maps Bluetooth protocol and service UUID strings to short names. The constants are all full
 * 128-bit UUID strings that share one suffix.
 */
namespace ValneTia.Bluetooth
{
    public static class BluetoothServiceProtocol
    {
        /// <summary>
        /// Each constant places a 16-bit assigned number in the Bluetooth base UUID, written as
        /// 0000xxxx-0000-1000-8000-00805f9b34fb.
        /// </summary>
        public const string SDP = "00000001-0000-1000-8000-00805f9b34fb";
        public const string UDP = "00000002-0000-1000-8000-00805f9b34fb";
        public const string RFCOMM = "00000003-0000-1000-8000-00805f9b34fb";
        public const string TCP = "00000004-0000-1000-8000-00805f9b34fb";
        public const string TCS_BIN = "00000005-0000-1000-8000-00805f9b34fb";
        public const string TCS_AT = "00000006-0000-1000-8000-00805f9b34fb";
        public const string ATT = "00000007-0000-1000-8000-00805f9b34fb";
        public const string OBEX = "00000008-0000-1000-8000-00805f9b34fb";
        public const string IP = "00000009-0000-1000-8000-00805f9b34fb";
        public const string FTP = "0000000A-0000-1000-8000-00805f9b34fb";
        public const string HTTP = "0000000C-0000-1000-8000-00805f9b34fb";
        public const string WSP = "0000000E-0000-1000-8000-00805f9b34fb";
        public const string BNEP = "0000000F-0000-1000-8000-00805f9b34fb";
        public const string HIDP = "00000011-0000-1000-8000-00805f9b34fb";
        public const string L2CAP = "00000100-0000-1000-8000-00805f9b34fb";
        public const string HSP = "00001108-0000-1000-8000-00805f9b34fb";
        public const string SPP = "00001101-0000-1000-8000-00805f9b34fb";
        public const string CTP = "00001109-0000-1000-8000-00805f9b34fb";
        public const string A2DP = "0000110b-0000-1000-8000-00805f9b34fb";
        public const string AVRCP = "0000110e-0000-1000-8000-00805f9b34fb";
        public const string HFP = "0000111e-0000-1000-8000-00805f9b34fb";
        public const string MAP = "00001133-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// This is the common tail of the constants above; prefixing eight hex digits to it makes a
        /// full UUID string.
        /// </summary>
        public const string BASE_UUID = "-0000-1000-8000-00805f9b34fb";

        /// <summary>
        /// Matches the input exactly and case-sensitively against the constants, and returns an
        /// unmatched input unchanged. So FTP is matched only with its upper-case A, and A2DP, AVRCP
        /// and HFP only with their lower-case letters.
        /// </summary>
        public static string getNameFromUuid(string uuid)
        {
            string name = uuid;
            // A null uuid matches no case, so the method returns null.
            switch (uuid)
            {
                case SDP:
                    name = "SDP";
                    break;
                case UDP:
                    name = "UDP";
                    break;
                case RFCOMM:
                    name = "RFCOMM";
                    break;
                case TCP:
                    name = "TCP";
                    break;
                // The returned names use a hyphen where the constant names use an underscore.
                case TCS_BIN:
                    name = "TCS-BIN";
                    break;
                case TCS_AT:
                    name = "TCS-AT";
                    break;
                case ATT:
                    name = "ATT";
                    break;
                case OBEX:
                    name = "OBEX";
                    break;
                case IP:
                    name = "IP";
                    break;
                case FTP:
                    name = "FTP";
                    break;
                case HTTP:
                    name = "HTTP";
                    break;
                case WSP:
                    name = "WSP";
                    break;
                case BNEP:
                    name = "BNEP";
                    break;
                case HSP:
                    name = "HSP";
                    break;
                case SPP:
                    name = "SPP";
                    break;
                case A2DP:
                    name = "A2DP";
                    break;
                case AVRCP:
                    name = "AVRCP";
                    break;
                case HFP:
                    name = "HFP";
                    break;
                case HIDP:
                    name = "HIDP";
                    break;
                case L2CAP:
                    name = "L2CAP";
                    break;
                case CTP:
                    name = "CTP";
                    break;
                case MAP:
                    name = "MAP";
                    break;
            }
            return name;
        }
    }
    
}
