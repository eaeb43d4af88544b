/*
 * Location updates start at a chosen LocationPrecision, stop, and arrive through LocationUpdated.
 */
using System;

namespace ValneTia
{
    public interface ILocationManager
    {
        event EventHandler<LocationUpdateEventArgs> LocationUpdated;
        void StartLocationUpdates(LocationPrecision precision);
        void StopLocationUpdates();
        bool IsLocationTrackingActive();
    }
}
