using System;
using System.IO;
using Example;
using GameServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The server stand-in, on a free loopback port, serving its own copy of the shipped data.</summary>
    public sealed class Server : IDisposable
    {
        public readonly string Resources = Launch.TempFolder();
        public readonly WebApplication App;

        public Server()
        {
            foreach (string file in Directory.GetFiles(EngineSettings.ResourcesPath, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Resources, Path.GetRelativePath(EngineSettings.ResourcesPath, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            App = ServerHost.Start(0, Resources);
        }

        public int Port
        {
            get { return ServerHost.GetPort(App); }
        }

        public ServerState State
        {
            get { return ServerHost.GetState(App); }
        }

        public void Dispose()
        {
            ServerHost.Stop(App);
        }
    }

    /// <summary>Inside an isolated launch: points the engine at the test's folder and server, and starts the game.</summary>
    public static class Launch
    {
        public static string TempFolder()
        {
            return Directory.CreateTempSubdirectory("game-tests-").FullName;
        }

        /// <summary>Port 0 means no server: every host is unreachable.</summary>
        public static void Prepare(int port, string dataPath)
        {
            EngineSettings.PersistentDataPath = dataPath;
            EngineSettings.HostMap.Clear();
            if (port > 0)
                EngineSettings.MapHosts("127.0.0.1:" + port, "quiz-backend.example", "ads.example", "launch.example", "api.allopass.com", "8.8.8.8");
            Engine.EchoLog = false;
            Engine.SceneLoaded += name =>
            {
                if (name == "Initialiser")
                    Scenes.Initialiser();
                else
                    Kit.Builder(name)?.Invoke(null, null);
            };
        }

        /// <summary>The program's start: the Initialiser level, run until the game enters its menu.</summary>
        public static bool Start(float seconds = 60f)
        {
            Application.LoadLevel("Initialiser");
            return Engine.RunUntil(() => Application.loadedLevelName == "MenuMain" || Application.loadedLevelName == "WheelFortune", seconds);
        }
    }
}
