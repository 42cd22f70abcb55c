// Stand-in for the game's server: command line entry. It runs until the process is stopped (Ctrl+C, kill).
using System;
using System.Threading;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// GameServer --port &lt;port&gt; --resources &lt;src/Assets/Resources&gt; [--quiet]
        /// (--quiet: no line per request).
        /// </summary>
        public static void Main(string[] args)
        {
            int port = 5080;
            string resources = null;
            bool logRequests = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--resources")
                {
                    resources = args[++i];
                }
                else if (args[i] == "--quiet")
                {
                    logRequests = false;
                }
            }
            WebApplication app = ServerHost.Start(port, resources, logRequests);
            Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + ServerHost.GetPort(app) + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
