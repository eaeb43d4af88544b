using System;
using System.IO;
using TurboVUiGateway;

namespace TurboVUi.Tests
{
    /// <summary>
    /// The gateway stand-in, in process, on a free loopback port, with the shipped settings.
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        public GatewayFixture()
        {
            Server = new GatewayServer(GatewayConfig.Load(Path.Combine(AppContext.BaseDirectory, "gateway.xml")));
            Port = Server.Start(0);
        }

        public GatewayServer Server { get; private set; }
        public int Port { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
