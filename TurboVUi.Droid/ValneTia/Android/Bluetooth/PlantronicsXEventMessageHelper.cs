/*
 * Turns a vendor-specific headset event intent into a VendorSpecificCommandObject built from its
 * extras, returning null and recording the error if construction throws; a non-null result still
 * needs IsValid to confirm a device, command and type were found.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using Microsoft.AppCenter.Crashes;

namespace ValneTia.Android.Bluetooth
{
    public static class PlantronicsXEventMessageHelper
    {
        public static BluetoothHeadset _btHeadset = null;

        public static VendorSpecificCommandObject parseIntent(Intent intent)
        {
            VendorSpecificCommandObject vs = null;
            try
            {
                vs = new VendorSpecificCommandObject(intent.Extras);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return vs;

        }
    }
}
