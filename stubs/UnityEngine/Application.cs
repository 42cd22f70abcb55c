// Stand-in for the Unity engine: Application, Time, Screen, Input, SystemInfo and the settings
// that point the player at this machine (see EngineSettings).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's settings. PersistentDataPath comes from UNITY_PERSISTENT_DATA_PATH;
    /// HostMap from UNITY_HOST_MAP ("host=127.0.0.1:port;other=127.0.0.1:port"): WWW and Ping reach
    /// a host only through this map, so no other address is ever contacted.
    /// </summary>
    public static class EngineSettings
    {
        public static string PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");

        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string DeviceUniqueIdentifier = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") ?? "device-" + Environment.MachineName;

        public static readonly Dictionary<string, string> HostMap = ParseHostMap(Environment.GetEnvironmentVariable("UNITY_HOST_MAP"));

        public static Dictionary<string, string> ParseHostMap(string value)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in (value ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2)
                    map[pair[0].Trim()] = pair[1].Trim();
            }
            return map;
        }

        /// <summary>Maps every host in the list to the same local address.</summary>
        public static void MapHosts(string address, params string[] hosts)
        {
            foreach (string host in hosts)
                HostMap[host] = address;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        private static string _loadedLevelName = string.Empty;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineSettings.PersistentDataPath);
                return EngineSettings.PersistentDataPath;
            }
        }

        public static string loadedLevelName
        {
            get { return _loadedLevelName; }
        }

        public static int loadedLevel { get; private set; }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer here, whatever machine runs it, unlike Unity, which reports the
            // platform the player actually runs on.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; }

        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }

        public static void ExternalCall(string functionName, params object[] args)
        {
            // Only logs the function name here and ignores args; in Unity's web player this calls
            // the named JavaScript function in the page.
            Debug.Log("Application.ExternalCall " + functionName);
        }

        internal static void SetLoadedLevel(string name, int index)
        {
            _loadedLevelName = name;
            loadedLevel = index;
            Time.LevelLoaded();
        }

        internal static void Reset()
        {
            _loadedLevelName = string.Empty;
            loadedLevel = 0;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        private static float _levelLoadTime;

        internal static void Advance(float frameSeconds)
        {
            frameCount++;
            realtimeSinceStartup += frameSeconds;
            deltaTime = frameSeconds * timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded()
        {
            _levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
            _levelLoadTime = 0f;
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// Fixed at 1280 by 800 in this stub, unlike Unity, which reports the current screen or
        /// window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 800; } }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return EngineSettings.DeviceUniqueIdentifier; }
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which vibrates a handheld device.
        /// </summary>
        public static void Vibrate()
        {
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27
    }

    /// <summary>No keys are down unless a test presses one with PressKey: it is down for the next frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key)
        {
            _pressed.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            // Every axis reads 0 here, unlike Unity, which returns the axis's current input value.
            return 0f;
        }

        internal static void NextFrame()
        {
            _down.Clear();
            _down.UnionWith(_pressed);
            _pressed.Clear();
        }

        internal static void Clear()
        {
            _down.Clear();
            _pressed.Clear();
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }

        public string text { get; set; } = string.Empty;

        public bool active { get; set; }

        public bool done { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            // No keyboard is shown: the object keeps the given text and never becomes done unless
            // code sets it, unlike Unity's on-screen keyboard.
            return new TouchScreenKeyboard { text = text, active = true };
        }
    }
}
