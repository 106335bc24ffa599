// Stand-in for the game's meta server, written from the game's calls: the console program. It listens at the
// client's meta server endpoint of the game's settings (src/settings.json), or at the address given with
// --url, until it is stopped (Ctrl+C).
using System;
using System.Threading;

namespace MetaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = null;
            for (var index = 0; index < args.Length; index++)
            {
                if (args[index] == "--url" && index + 1 < args.Length)
                {
                    url = args[++index];
                }
                else if (args[index].StartsWith("--url="))
                {
                    url = args[index].Substring("--url=".Length);
                }
            }
            var stopped = new ManualResetEventSlim();
            using (var server = MetaServerApp.Start(url))
            {
                server.LogRequests = true;
                Console.CancelKeyPress += (sender, eventArgs) =>
                {
                    eventArgs.Cancel = true;
                    stopped.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, eventArgs) => stopped.Set();
                Console.WriteLine("Meta server stand-in listening at {0}", server.Url);
                stopped.Wait();
            }
        }
    }
}
