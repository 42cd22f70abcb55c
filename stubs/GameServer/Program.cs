// Stand-in for the game's server: command line entry.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    public static class Program
    {
        private const string Usage =
            "Usage: GameServer --port <port> --resources <path to src/Assets/Resources> [--start-tokens <n>] [--questions <file>] [--quiet]";

        public static int Main(string[] args)
        {
            int port = 5080;
            string resources = null;
            ServerOptions options = new ServerOptions { LogRequests = true };
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
                        {
                            return Fail("--port needs a number.");
                        }
                        i++;
                        break;
                    case "--resources":
                        resources = value;
                        i++;
                        break;
                    case "--start-tokens":
                        int tokens;
                        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out tokens))
                        {
                            return Fail("--start-tokens needs a number.");
                        }
                        options.StartingTokens = tokens;
                        i++;
                        break;
                    case "--questions":
                        options.TournamentQuestionsFile = value;
                        i++;
                        break;
                    case "--quiet":
                        options.LogRequests = false;
                        break;
                    case "--help":
                    case "-h":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        return Fail("Unknown argument " + args[i] + ".");
                }
            }
            if (string.IsNullOrEmpty(resources) || !Directory.Exists(resources))
            {
                return Fail("--resources must name an existing folder.");
            }

            WebApplication app;
            try
            {
                app = ServerHost.Start(port, resources, options);
            }
            catch (IOException exception)
            {
                Console.Error.WriteLine("Cannot listen on 127.0.0.1:" + port + ": " + exception.Message);
                return 1;
            }
            Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + ServerHost.GetPort(app) + "/ (resources: " + Path.GetFullPath(resources) + ")");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
            {
                stop.Wait();
            }
            ServerHost.Stop(app);
            Console.WriteLine("Game server stand-in stopped.");
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
