using System;
using System.Linq;
using DrabeLio.Core.ApplicationModels.Objects;
using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;
using DrabeLio.Core.IO.ProtocolSockets;
using DrabeLio.Core.Serialization.TurboVUi_V2;
using Droid;
using ValneTia.Android;
using ValneTia.Audio;

namespace TurboVUi.Tests
{
    /// <summary>
    /// A second phone: a ClientController joined as TurboVUIClient joins it, over the app's own
    /// socket and audio factories, logged in to the gateway stand-in.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public Phone(int port, string user, string password)
        {
            var format = new PCMFormat(11025, 16, 1);
            var settings = new ClientSettings(new ComputerSettings.Builder { ComputerName = user + "-phone", ComputerUser = "Android", MacAddress = "0A0B0C0D0E0F" }.Build(), 8, 0, 0);
            Controller = new ClientController(new CT_ProtocolClient(new DroidSocket(), new CT_ProtocolV3()),
                new DroidAudioPlayerFactory(format, TimeSpan.FromSeconds(0.2)), new DroidAudioRecorderFactory(format, TimeSpan.FromSeconds(0.2)), settings);
            Controller.Connect(new DrabeLioEndpoint.Builder { Endpoint = new ValneTia.Networking.IPEndPoint("127.0.0.1", port) }.Build(), TurboVUi.LICENSE_TYPE.CLIENT_LICENSE, user, password);
            if (!Wait.Until(() => Controller.Session.ConnectionStatus == ClientConnectionStatus.LoggedIn && Controller.Channels.Zones.Count > 0))
                throw new TimeoutException(user + " did not log in");
        }

        public ClientController Controller { get; private set; }

        /// <summary>
        /// The subscriber of that name once the phone lists it; null when it does not in time.
        /// </summary>
        public TurboVUi.User Subscriber(string name)
        {
            TurboVUi.UserAvailabilityStructV2 status = null;
            Wait.Until(() => (status = Controller.Statuses.GetAllSubscriberStatus().FirstOrDefault(s => s.user.name == name)) != null);
            return status?.user;
        }

        public void Dispose()
        {
            Controller.Disconnect();
            Controller.Dispose();
        }
    }
}
