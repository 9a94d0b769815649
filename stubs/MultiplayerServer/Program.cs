// Starts the multiplayer server stand-in: dotnet run --project stubs/MultiplayerServer [port] [--min-version X.Y]
using System;
using System.Threading;

namespace MultiplayerServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new MultiplayerServer();
            int port = MultiplayerServer.DefaultPort;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--min-version" && i + 1 < args.Length)
                    server.MinClientVersion = Version.Parse(args[++i]);
                else
                    port = int.Parse(args[i]);
            }
            server.Start(port);
            Console.WriteLine("Multiplayer server on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
