/*
 * Carries one location reading as event data. Position, reported speed and accuracy are required,
 * while the calculated speed, distance and deferred flag default to 0, 0 and false when a caller
 * leaves them out.
 */
using System;

namespace ValneTia
{ 
	public class LocationUpdateEventArgs : EventArgs
	{
		private double latitude;
		private double longitude;
        private double speed;
        private double accuracy;
        private double calcspeed;
        private double distance;
        private bool deferred;

		/// <summary>
		/// Every value is stored exactly as given, with no range or unit checks, and all of them
		/// are read-only afterwards.
		/// </summary>
		public LocationUpdateEventArgs (double latitude, double longitude, 
            double speed, double accuracy, double calcSpeed = 0, double dist = 0, bool deferred = false)
		{
			this.latitude = latitude;
			this.longitude = longitude;
            this.speed = speed;
            this.accuracy = accuracy;
            this.calcspeed = calcSpeed;
            this.distance = dist;
            this.deferred = deferred;
		}

		public double Latitude
		{
			get { return latitude; }
		}

		public double Longitude
		{
			get { return longitude; }
		}

        public double Speed
        {
            get { return speed; }
        }

        public double Accuracy
        {
            get { return accuracy; }
        }

        public double CalcSpeed
        {
            get { return calcspeed; }
        }

        public double Distance
        {
            get { return distance; }
        }

        public bool Deferred
        {
            get { return deferred; }
        }
	}
}
