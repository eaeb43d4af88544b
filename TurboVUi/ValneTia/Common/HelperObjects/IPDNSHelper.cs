using System;
using System.Linq;
using System.Net;

namespace ValneTia.Common.HelperObjects
{
    /// <summary>
    /// Tells IPv4 addresses from host names in "host[:port]" text; the port is 48222 when none is
    /// given.
    /// </summary>
    public static class IPDNSHelper
    {
        public const int DefaultPort = 48222;

        /// <summary>
        /// An IPv4 address of four dotted numbers, with or without a valid port.
        /// </summary>
        public static bool CanParseToIp(string address)
        {
            IPEndPoint endpoint;
            return Shared.IPEndPointParser.TryParse((address ?? "").Trim(), DefaultPort, out endpoint);
        }

        /// <summary>
        /// A host name (letters, digits, '-' and '.', not all numeric), with or without a valid port.
        /// </summary>
        public static bool CanParseToDNS(string address)
        {
            string host;
            int port;
            if (!Split(address, out host, out port) || host.Length > 253 || Uri.CheckHostName(host) != UriHostNameType.Dns) return false;
            foreach (string label in host.Split('.'))
            {
                if (label.Length == 0 || label.Length > 63 || label.StartsWith("-") || label.EndsWith("-")) return false;
            }
            return !host.Split('.').All(label => label.All(char.IsDigit));
        }

        public static string GetDNSOnly(string address)
        {
            string host;
            int port;
            Split(address, out host, out port);
            return host;
        }

        public static string GetDNSAndPort(string address)
        {
            string host;
            int port;
            Split(address, out host, out port);
            return host + ":" + port;
        }

        private static bool Split(string address, out string host, out int port)
        {
            host = (address ?? "").Trim();
            port = DefaultPort;
            int colon = host.IndexOf(':');
            if (colon < 0) return host.Length > 0;
            string portText = host.Substring(colon + 1);
            host = host.Substring(0, colon);
            int parsed;
            if (!int.TryParse(portText, out parsed) || parsed <= 0 || parsed > 65535) return false;
            port = parsed;
            return host.Length > 0;
        }
    }
}
