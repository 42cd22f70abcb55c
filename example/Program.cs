using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: loads the "Initialiser" level, builds what that scene holds, and runs frames until
    /// the game has entered its menu (or quit), printing the log as it goes.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0]) : 120f;
            Engine.SceneLoaded += name =>
            {
                if (name == "Initialiser")
                    Scenes.Initialiser();
            };
            Application.LoadLevel("Initialiser");
            bool entered = Engine.RunUntil(() => Engine.QuitRequested
                || Application.loadedLevelName == "MenuMain" || Application.loadedLevelName == "WheelFortune", seconds);
            Engine.RunFrames(10);
            Console.WriteLine("Level: " + Application.loadedLevelName + ", tokens: "
                + (TokenManager.Instance != null && Assets.Scripts.GamePlay.GameGlobals.playerProfile != null ? TokenManager.Instance.GetTokens.ToString() : "-"));
            return entered ? 0 : 1;
        }
    }
}
