// Stand-in for the Plugin.Geolocator library (not served by any registry): a GPS device that reports
// the position given in the environment variable TURBOVUI_POSITION ("lat,lon[,speed]") once it has a
// fix, a second after listening starts, and then at the requested interval; it reports nothing when
// the variable is unset.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Speed { get; set; }
        public double Accuracy { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
        Task StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new EnvironmentGeolocator();
    }

    internal class EnvironmentGeolocator : IGeolocator
    {
        private Timer timer;

        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening { get { return timer != null; } }
        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            return Task.FromResult(ReadPosition());
        }

        public Task StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            timer?.Dispose();
            timer = new Timer(state =>
            {
                Position position = ReadPosition();
                if (position != null) PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }, null, TimeSpan.FromSeconds(1), minimumTime);
            return Task.CompletedTask;
        }

        public Task StopListeningAsync()
        {
            timer?.Dispose();
            timer = null;
            return Task.CompletedTask;
        }

        private Position ReadPosition()
        {
            string text = Environment.GetEnvironmentVariable("TURBOVUI_POSITION");
            if (string.IsNullOrWhiteSpace(text)) return null;
            string[] parts = text.Split(',');
            double Part(int i) => i < parts.Length ? double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture) : 0;
            // Accuracy repeats DesiredAccuracy, where the library reports the accuracy measured
            // for each reading.
            return new Position { Latitude = Part(0), Longitude = Part(1), Speed = Part(2), Accuracy = DesiredAccuracy };
        }
    }
}
