// Part of the gateway stand-in (see GatewayServer.cs): its settings file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TurboVUi;

namespace TurboVUiGateway
{
    /// <summary>
    /// The settings file: gateway name, users, radios, zones with channels, the channel at start.
    /// </summary>
    public class GatewayConfig
    {
        public string Name { get; private set; }
        public List<ConfigUser> Users { get; } = new List<ConfigUser>();
        public List<ConfigRadio> Radios { get; } = new List<ConfigRadio>();
        public List<Zone> Zones { get; } = new List<Zone>();
        public ushort Zone { get; private set; }
        public ushort Channel { get; private set; }

        public static GatewayConfig Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var config = new GatewayConfig
            {
                Name = (string)root.Attribute("name"),
                Zone = (ushort)(int)root.Attribute("zone"),
                Channel = (ushort)(int)root.Attribute("channel")
            };
            foreach (XElement user in root.Elements("user"))
                config.Users.Add(new ConfigUser { Name = (string)user.Attribute("name"), Password = (string)user.Attribute("password"), Id = (ulong)user.Attribute("id") });
            foreach (XElement radio in root.Elements("radio"))
                config.Radios.Add(new ConfigRadio { Name = (string)radio.Attribute("name"), Id = (ulong)radio.Attribute("id"), Available = (bool)radio.Attribute("available") });
            foreach (XElement zone in root.Elements("zone"))
                config.Zones.Add(new Zone
                {
                    id = (ushort)(int)zone.Attribute("id"),
                    name = (string)zone.Attribute("name"),
                    channels = zone.Elements("channel").Select(c => new Channel { id = (ushort)(int)c.Attribute("id"), name = (string)c.Attribute("name") }).ToArray()
                });
            return config;
        }
    }

    public class ConfigUser
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public ulong Id { get; set; }
    }

    public class ConfigRadio
    {
        public string Name { get; set; }
        public ulong Id { get; set; }
        public bool Available { get; set; }

        public User ToUser()
        {
            return new User(Id, Name) { isMototrboRadio = true };
        }
    }
}
