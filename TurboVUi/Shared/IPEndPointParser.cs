/*
 * Parses dotted IPv4 endpoint strings with an optional port, and tests addresses for multicast.
 */
using System;
using System.Net;

namespace Shared
{
    public static class IPEndPointParser
    {
        /// <summary>
        /// A first byte from 224 to 239 is the IPv4 multicast range.
        /// </summary>
        public static bool IsMulticast(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            if (bytes[0] >= 224 &&
                bytes[0] <= 239) return true;
            else return false;
        }
        public static IPEndPoint Parse(string str, int defaultPort)
        {            
            try
            {
                string[] quadSplit = str.Split(new char[] { '.' });
                if(quadSplit.Length != 4)
                {
                    throw new Exception("Invalid IPEndpoint format.");
                }

                string[] portSplit = str.Split(new char[] { ':' });
                if (portSplit.Length == 1)
                {
                    return new IPEndPoint(IPAddress.Parse(portSplit[0]), defaultPort);
                }
                else if (portSplit.Length == 2)
                {
                    return new IPEndPoint(IPAddress.Parse(portSplit[0]), Convert.ToInt32(portSplit[1]));
                }
            }
            catch { }

            throw new Exception("Invalid IPEndpoint format");           
        }
        /// <summary>
        /// Returns false with a null endpoint instead of throwing.
        /// </summary>
        public static bool TryParse(string str, int defaultPort, out IPEndPoint endpoint)
        {
            try
            {
                endpoint = Parse(str, defaultPort);
                return true;
            }
            catch { }

            endpoint = null;
            return false;
        }
    }
}
