/*
 * Looks up names, a title, a description and characteristics to subscribe to for vendor BLE
 * service UUIDs, with one service currently known. Each lookup upper-cases its input, so letter
 * case does not matter.
 */
using System;
using System.Collections.Generic;

namespace ValneTia.Bluetooth
{
    public static class VendorSpecificBleServiceUuids
    {        
        public const string AinaBleServiceIdentificationNumber = "127FACE1-CB21-11E5-93D0-0002A5D5C51B";
        public const string AinaBleButtonMaskCharacteristic = "127FBEEF-CB21-11E5-93D0-0002A5D5C51B";

        public static List<string> GetCharacteristicsToNotifyUuidForServiceUuid(string bleServiceUuid)
        {
            List<string> list = new List<string>();
            // Upper-casing the input lets lower-case UUIDs match the upper-case constants. A null
            // input throws from ToUpper.
            switch (bleServiceUuid.ToUpper())
            {
                case AinaBleServiceIdentificationNumber:
                    // Returned in upper case. An unknown service gets an empty list rather than
                    // null.
                    list.Add(AinaBleButtonMaskCharacteristic.ToUpper());
                    break;
            }
            return list;
        }
        public static string GetNameFromBleServiceUuid(string bleServiceUuid)
        {
            // An unknown service returns the literal "<Unknown>" rather than null.
            string name = "<Unknown>";
            switch(bleServiceUuid.ToUpper())
            {
                case AinaBleServiceIdentificationNumber:
                    name = "Aina PTT Voice Responder";
                    break;
            }

            return name;
        }

        public static string GetTitleFromBleServiceUuid(string bleServiceUuid)
        {
            // Uses the same "<Unknown>" fallback as the name lookup.
            string name = "<Unknown>";
            switch (bleServiceUuid.ToUpper())
            {
                case AinaBleServiceIdentificationNumber:
                    name = "Aina";
                    break;
            }

            return name;
        }

        public static string GetDescriptionFromBleServiceUuid(string bleServiceUuid)
        {
            string name = "<Unknown>";
            switch (bleServiceUuid.ToUpper())
            {
                case AinaBleServiceIdentificationNumber:
                    name = "PTT Voice Responder";
                    break;
            }

            return name;
        }

        public static bool IsKnownServiceUuid(string bleServiceUuid)
        {
            bool isKnown = false;
            switch (bleServiceUuid.ToUpper())
            {
                case AinaBleServiceIdentificationNumber:
                    isKnown = true;
                    break;
            }
            return isKnown;
        }
    }
}
