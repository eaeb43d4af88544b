// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (the App Center SDK; no app-analytics
// service is reached from here): each call writes one log line to the console; the install id is one
// new Guid per process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly Guid installId = Guid.NewGuid();

        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("AppCenter: started with " + services.Length + " services");
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            return Task.FromResult<Guid?>(installId);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("AppCenter event: " + name + (properties == null ? "" : " " + string.Join(", ", properties)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.WriteLine("AppCenter error: " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}
