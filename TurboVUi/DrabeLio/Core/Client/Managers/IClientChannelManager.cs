using System.Collections.ObjectModel;
using System.Linq;
using TurboVUi;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    /// <summary>
    /// Handlers get only the manager; read CurrentZoneChannel to learn the new zone and channel.
    /// </summary>
    public delegate void ChannelChangedHandler(IClientChannelManager manager);
    public delegate void ZoneChannelUpdateHandler(IClientChannelManager manager);

    /// <summary>
    /// Manager class for changing the clients zone and channel settings
    /// </summary>
    public interface IClientChannelManager
    {
        event ChannelChangedHandler ChannelChanged;
        event ZoneChannelUpdateHandler ZoneChannelUpdate;

        ZoneChannel CurrentZoneChannel { get; }

        /// <summary>
        /// Changes the zone and channel on the gateway and the radio. The End user should
        /// not call this!
        /// 
        /// This will fire off the zone update from the gateway.
        /// </summary>
        void SetChannel(Zone zone, Channel channel);
        /// <summary>
        /// Changes the zone and channel on the gateway and the radio. The End user should
        /// not call this!
        /// 
        /// This will fire off the zone update from the gateway.
        /// </summary>
        void SetChannel(ushort zone, ushort channel);

        /// <summary>
        /// A read-only wrapper, so callers cannot add or remove zones through it.
        /// </summary>
        ReadOnlyCollection<Zone> Zones { get; }

    }
}
