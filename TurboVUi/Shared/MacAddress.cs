/*
 * Wraps a PhysicalAddress for parsing, dash-separated display, equality by address bytes and a
 * numeric form.
 */
using System;
using System.Net.NetworkInformation;

namespace Shared
{
    public class MacAddress
    {
        /// <summary>
        /// Starts as PhysicalAddress.None, which has no bytes, so ToString gives an empty string
        /// and GetMACLong gives 0.
        /// </summary>
        private PhysicalAddress mac = PhysicalAddress.None;

        public MacAddress()
        {}
        public MacAddress(PhysicalAddress mac)
        {
            if (mac == null) throw new ArgumentNullException("mac");

            this.mac = mac;
        }
        public MacAddress(string macStr)
        {
            // Colons become dashes and letters become uppercase before PhysicalAddress.Parse, so
            // "aa:bb:cc:dd:ee:ff" is accepted.
            macStr = macStr.Replace(':', '-').ToUpper();

            mac = PhysicalAddress.Parse(macStr);
        }

        public override string ToString()
        {
            return BitConverter.ToString(mac.GetAddressBytes());            
        }

        /// <summary>
        /// Treats the first byte as least significant: bytes 01-02 give 1 + 2×256 = 513.
        /// </summary>
        public UInt64 GetMACLong()
        {
            byte[] macBytes = mac.GetAddressBytes();

            UInt64 converted = 0;
            for (int i = 0; i < macBytes.Length; i++)
            {
                converted += macBytes[i] * (UInt64)Math.Pow(256, i);
            }

            return converted;
        }

        public override bool Equals(object obj)
        {
            MacAddress cmpMac = obj as MacAddress;
            if (cmpMac == null) return false;

            return cmpMac.mac.Equals(mac);
        }
        public override int GetHashCode()
        {
            return mac.GetHashCode();
        }
    }
}
