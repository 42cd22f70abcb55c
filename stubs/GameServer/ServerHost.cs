// Stand-in for the game's server: starts and stops it, in this process or from the command line.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    /// <summary>
    /// Starts the server on 127.0.0.1 only. Tests use Start/GetState/Stop; Program uses it for the
    /// command line.
    /// </summary>
    public static class ServerHost
    {
        /// <summary>
        /// Starts a server listening on 127.0.0.1:port (0 = any free port, see GetPort) that serves the
        /// game's Resources folder (packs, pictures, Config/gameconfig.json, AchievementsDescription.txt).
        /// Returns once it accepts connections.
        /// </summary>
        public static WebApplication Start(int port, string resourcesDir, ServerOptions options = null)
        {
            ServerState state = new ServerState(resourcesDir, options ?? new ServerOptions());

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
            builder.Services.AddSingleton(state);
            // No console lifetime: the host must not take over Ctrl+C or SIGTERM of the process that runs it.
            builder.Services.AddSingleton<IHostLifetime, PassiveLifetime>();

            WebApplication app = builder.Build();
            Router router = new Router(state);
            AccountRoutes.Register(router);
            BroadcasterRoutes.Register(router);
            ProfileRoutes.Register(router);
            TournamentRoutes.Register(router);
            LeaderboardRoutes.Register(router);
            AchievementRoutes.Register(router);
            SocialRoutes.Register(router);
            StoreRoutes.Register(router);
            ContentRoutes.Register(router);
            app.Run(context => router.HandleAsync(context));

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// The in-memory state of a started server (clock, accounts, tournaments...).
        /// </summary>
        public static ServerState GetState(WebApplication app)
        {
            return app.Services.GetRequiredService<ServerState>();
        }

        /// <summary>
        /// The port the server listens on (useful after Start(0, ...)).
        /// </summary>
        public static int GetPort(WebApplication app)
        {
            IServerAddressesFeature addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
            string address = addresses.Addresses.First();
            return new Uri(address).Port;
        }

        /// <summary>
        /// Stops the server and frees its port.
        /// </summary>
        public static void Stop(WebApplication app)
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        /// <summary>
        /// A host lifetime that waits for nothing and listens to no signal.
        /// </summary>
        private sealed class PassiveLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }
    }
}
