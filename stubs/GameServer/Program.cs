// A stand-in for the game's server: the console start (port from --port N, GAME_SERVER_PORT, or the default).
using System;
using System.Threading;

namespace GameServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = StubServer.PortFromSettings(args);

            using (var server = new StubServer(port))
            {
                server.Start();
                Console.WriteLine("Stand-in game server on http://{0}/ (auth: {1}); Ctrl+C stops it", server.Address, server.AuthUrl);

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }

            return 0;
        }
    }
}
