// Stand-in for the game's server: starts and stops it, in a test's process or from the command line.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public static class ServerHost
    {
        /// <summary>
        /// Starts a server on 127.0.0.1:port (0 = any free port, see GetPort) that serves the game's
        /// Resources folder. Returns once it accepts connections.
        /// </summary>
        public static WebApplication Start(int port, string resourcesDir, bool logRequests = false)
        {
            ServerState state = new ServerState(resourcesDir);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
            builder.Services.AddSingleton(state);
            // The host must not take over Ctrl+C or SIGTERM of the process that runs it.
            builder.Services.AddSingleton<IHostLifetime, PassiveLifetime>();

            WebApplication app = builder.Build();
            app.UseHttpMethodOverride();
            app.UseRouting();
            Router router = new Router(app, state, logRequests);
            AccountRoutes.Register(router);
            ProfileRoutes.Register(router);
            TournamentRoutes.Register(router);
            LeaderboardRoutes.Register(router);
            AchievementRoutes.Register(router);
            SocialRoutes.Register(router);
            StoreRoutes.Register(router);
            ContentRoutes.Register(router);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static ServerState GetState(WebApplication app)
        {
            return app.Services.GetRequiredService<ServerState>();
        }

        public static int GetPort(WebApplication app)
        {
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new Uri(address).Port;
        }

        public static void Stop(WebApplication app)
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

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
