/*
 * Drives the shared Plugin.Geolocator instance. Starting sets the desired accuracy from the
 * requested precision, subscribes the position handler and begins listening, and each position
 * change is re-raised as LocationUpdated. Stopping ends listening and removes the handler.
 */
using System;
using ValneTia.Logging;
using Plugin.Geolocator;
using ValneTia;
using Plugin.Geolocator.Abstractions;

namespace TurboVUiAppController
{
    public class CrossPlatformLocationManager : ILocationManager
    {
        /// <summary>
        /// One static locator shared by every instance of this class.
        /// </summary>
        static IGeolocator locator = CrossGeolocator.Current;
        public event EventHandler<LocationUpdateEventArgs> LocationUpdated;
        public event EventHandler<string> LocationManagerMessage;
        public const double LOCATION_MIN_DISTANCE_LOW = 500;
        public const double LOCATION_MIN_DISTANCE_HIGH = 50;
        /// <summary>
        /// In milliseconds, so 30 seconds between updates.
        /// </summary>
        public const int LOCATION_UPDATE_INTERVAL = 30 * 1000;

         private void Loc_PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                // The catch also covers an invocation with no LocationUpdated subscriber.
                LocationUpdated(this, new LocationUpdateEventArgs(e.Position.Latitude, e.Position.Longitude, e.Position.Speed, e.Position.Accuracy, 0, 0, false));
            }
            catch (Exception ex)
            {
                Logger.Debug("CrossPlatformLocationManager.Loc_PositionChanged() Exception: " + ex.Message);
            }
        }

        public void StartLocationUpdates(LocationPrecision precision)
        {
            // Precise and Tactical ask for 50 m, any other precision for 500 m.
            if (precision == LocationPrecision.Precise || precision == LocationPrecision.Tactical)
            {
                locator.DesiredAccuracy = LOCATION_MIN_DISTANCE_HIGH;  // in meters
            }
            else
            {
                locator.DesiredAccuracy = LOCATION_MIN_DISTANCE_LOW;  // in meters
            }

            // Removed first, so a Start call without a Stop in between keeps one handler.
            locator.PositionChanged -= Loc_PositionChanged;
            locator.PositionChanged += Loc_PositionChanged;
            localStartUpdate();
        }

        private void localStartUpdate()
        {
            // this first call fixes an intermittent problem trying to get the first fix.    
            try
            {
                // Started with a 10 s timeout and not awaited, so the method moves straight on to
                // listening.
                locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
            }
            catch (Exception ex)
            {
                Logger.Debug("CrossPlatformLocationManager.localStartUpdate() Exception: " + ex.Message);
            }

            // Blocks until listening starts. The desired accuracy value also serves as the minimum
            // distance between updates, so 50 m or 500 m.
            locator.StartListeningAsync(TimeSpan.FromMilliseconds(LOCATION_UPDATE_INTERVAL), locator.DesiredAccuracy).Wait();        
        }

        public void StopLocationUpdates()
        {
            if (locator != null)
            {
                if (locator.IsListening)
                {
                    // Waits for listening to stop before the handler is removed.
                    locator.StopListeningAsync().Wait();
                }
                locator.PositionChanged -= Loc_PositionChanged;
            }
        }

        public bool IsLocationTrackingActive()
        {
            return locator != null && locator.IsListening;
        }
    }
}
