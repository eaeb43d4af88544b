/*
 * Splits and builds host text of the forms address, address:port and [ipv6]:port. AddressIsIpv6
 * chooses the branch: "host:80" splits at its single colon, while "fe80::1" has several colons and
 * is taken whole as an address. A port that is not plain digits, or is above 65535, gives back the
 * caller's default.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace ValneTia.Networking
{
    /// <summary>
    /// Splits and joins "address[:port]" text; IPv6 addresses take the bracket form "[address]:port".
    /// </summary>
    public static class IPAddressHelper
    {
        public static string CombineAddressAndPort(string address, int port)
        {
            string portText = port.ToString(CultureInfo.InvariantCulture);
            // ("::1", 8080) gives "[::1]:8080"; ("[::1]", 8080) is stripped first, so the brackets
            // are not doubled.
            return AddressIsIpv6(address) ? "[" + AddressPartIpv6(address) + "]:" + portText : address + ":" + portText;
        }

        /// <summary>
        /// A leading '[' or more than one ':' means IPv6.
        /// </summary>
        public static bool AddressIsIpv6(string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            // "a:b" has a single colon, so its first and last colon positions match and it counts
            // as not IPv6.
            return str.StartsWith("[") || str.IndexOf(':') != str.LastIndexOf(':');
        }

        public static bool IsValidIpv6Address(string str)
        {
            IPAddress address;
            return IPAddress.TryParse(AddressPartIpv6(str), out address) && address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        public static string AddressPartIpv6(string str)
        {
            str = str.Trim();
            if (!str.StartsWith("[")) return str;
            int end = str.IndexOf(']');
            // Without a closing bracket, only the leading '[' is dropped.
            return end < 0 ? str.Substring(1) : str.Substring(1, end - 1);
        }

        public static int PortPartIpv6(string str, int defaultPort)
        {
            str = str.Trim();
            int end = str.IndexOf("]:", StringComparison.Ordinal);
            // "[::1]" with no port, or "::1" without brackets, gives the default.
            return str.StartsWith("[") && end > 0 ? ParsePort(str.Substring(end + 2), defaultPort) : defaultPort;
        }

        public static string AddressPart(string str)
        {
            if (AddressIsIpv6(str)) return AddressPartIpv6(str);
            int colon = str.IndexOf(':');
            return colon < 0 ? str : str.Substring(0, colon);
        }

        public static int PortPart(string str, int defaultPort)
        {
            if (AddressIsIpv6(str)) return PortPartIpv6(str, defaultPort);
            int colon = str.IndexOf(':');
            // "host:" leaves empty text, which fails to parse and gives the default.
            return colon < 0 ? defaultPort : ParsePort(str.Substring(colon + 1), defaultPort);
        }

        private static int ParsePort(string text, int defaultPort)
        {
            int port;
            // NumberStyles.None rejects signs and spaces, so "+80" and "-1" give the default and
            // only the upper bound needs a check.
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out port) && port <= 65535 ? port : defaultPort;
        }
    }
}
