// Stands in for the Sydenor API server: `dotnet run --project stubs/ApiServer [port]` serves it on 127.0.0.1.
using System;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            using (var server = new ApiServer().Start(port))
            {
                Console.WriteLine("API server on " + server.Url + " (sign in: " + server.Url + "oauth/authorize?account=NAME&redirect_uri=URI)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
