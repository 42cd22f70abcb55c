// Stand-in for the Unity engine: PlayerPrefs, kept in a file under persistentDataPath so that
// values last across launches.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string[]> _values;
        private static string _path;
        private static bool _dirty;

        private static Dictionary<string, string[]> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_values == null || _path != path)
                {
                    _path = path;
                    _values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path))
                        : new Dictionary<string, string[]>();
                }
                return _values;
            }
        }

        private static void Set(string key, string type, string value)
        {
            Values[key] = new[] { type, value };
            _dirty = true;
            // Outside a frame, each change is written to the file at once. Unity instead keeps
            // changes in memory until Save is called or the application quits.
            if (!Engine.InFrame)
                Flush();
        }

        private static string Get(string key, string type)
        {
            string[] entry;
            return Values.TryGetValue(key, out entry) && entry[0] == type ? entry[1] : null;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "float");
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            _dirty = true;
            if (!Engine.InFrame)
                Flush();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            _dirty = true;
            Flush();
        }

        public static void Save()
        {
            Flush();
        }

        internal static void Flush()
        {
            if (!_dirty || _values == null)
                return;
            File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            _dirty = false;
        }

        /// <summary>Writes what is pending and forgets the values, so the next read comes from the file.</summary>
        internal static void Unload()
        {
            Flush();
            _values = null;
        }
    }
}
