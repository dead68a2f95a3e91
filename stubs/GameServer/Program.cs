// Runs the game server stand-in alone: dotnet run --project stubs/GameServer -- --port 8080
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            int i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length) port = int.Parse(args[i + 1]);
            var server = new Server(Path.Combine(AppContext.BaseDirectory, "data"));
            server.Start(port).Wait();
            Console.WriteLine("Game server stand-in on 127.0.0.1:" + server.Port + " (set http_proxy=http://127.0.0.1:" + server.Port + ")");
            server.WaitForShutdown();
        }
    }
}
