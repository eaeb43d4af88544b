// The gateway stand-in's console program (see GatewayServer.cs).
using System;
using System.IO;
using System.Threading;

namespace TurboVUiGateway
{
    /// <summary>
    /// dotnet run --project stubs/Gateway -- [--port 48222] [--config stubs/Gateway/gateway.xml]
    /// Runs until stopped (Ctrl+C).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 48222;
            string configPath = Path.Combine(AppContext.BaseDirectory, "gateway.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--config") configPath = args[i + 1];
            }
            GatewayConfig config = GatewayConfig.Load(configPath);
            using (var server = new GatewayServer(config))
            {
                Console.WriteLine("Gateway \"" + config.Name + "\" listening on 127.0.0.1:" + server.Start(port));
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
