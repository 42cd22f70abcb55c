using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Key/value store kept across launches, one file per ES file under
/// persistentDataPath/ES/. A key is either "file?tag=name" (one value among the tags of that file)
/// or a bare "file", which is a file holding that single value. Each file is a JSON object whose
/// values are text (or a list of texts for SaveList); Load converts the text back to the type
/// asked for, so a value saved as one type and loaded as another gives whatever that text parses
/// to, or an exception when it does not parse.
/// </summary>
public static class ES
{
    private const string TagSeparator = "?tag=";
    private const string FolderName = "ES";

    // A bare file keeps its single value under this tag.
    private const string BareTag = "";

    private static string FolderPath
    {
        get { return Path.Combine(Application.persistentDataPath, FolderName); }
    }

    /// <summary>
    /// Makes sure the store folder exists. The other calls work without it.
    /// </summary>
    public static void Init()
    {
        Directory.CreateDirectory(FolderPath);
    }

    /// <summary>
    /// A bare file: whether the file exists. A tagged key: whether its file holds that tag.
    /// </summary>
    public static bool Exists(string key)
    {
        string file;
        string tag;
        SplitKey(key, out file, out tag);

        JsonObject tags = ReadFile(file);
        if (tags == null)
        {
            return false;
        }
        return tag == null || tags.ContainsKey(tag);
    }

    /// <summary>
    /// Saves the value as text. Saving a bare file replaces the whole file.
    /// </summary>
    public static void Save<T>(string key, T value)
    {
        WriteNode(key, JsonValue.Create(ToText(value)));
    }

    /// <summary>
    /// Saves the list as a list of texts.
    /// </summary>
    public static void SaveList<T>(string key, List<T> value)
    {
        JsonArray array = new JsonArray();
        foreach (T item in value)
        {
            array.Add(JsonValue.Create(ToText(item)));
        }
        WriteNode(key, array);
    }

    /// <summary>
    /// The saved value converted to T; throws KeyNotFoundException when the key is missing.
    /// </summary>
    public static T Load<T>(string key)
    {
        JsonNode node;
        if (!TryReadNode(key, out node))
        {
            throw new KeyNotFoundException("ES: no value saved under '" + key + "'");
        }
        return FromText<T>(key, node);
    }

    /// <summary>
    /// The saved value converted to T, or defaultValue when the key is missing.
    /// </summary>
    public static T Load<T>(string key, T defaultValue)
    {
        JsonNode node;
        if (!TryReadNode(key, out node))
        {
            return defaultValue;
        }
        return FromText<T>(key, node);
    }

    /// <summary>
    /// The saved list, each item converted to T; an empty list when the key is missing.
    /// </summary>
    public static List<T> LoadList<T>(string key)
    {
        List<T> result = new List<T>();
        JsonNode node;
        if (!TryReadNode(key, out node))
        {
            return result;
        }

        JsonArray array = node as JsonArray;
        if (array == null)
        {
            throw new InvalidCastException("ES: the value under '" + key + "' is not a list");
        }
        foreach (JsonNode item in array)
        {
            result.Add(FromText<T>(key, item));
        }
        return result;
    }

    /// <summary>
    /// A bare file: deletes the file with all its tags. A tagged key: removes that tag only.
    /// </summary>
    public static void Delete(string key)
    {
        string file;
        string tag;
        SplitKey(key, out file, out tag);

        string path = FilePath(file);
        if (tag == null)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return;
        }

        JsonObject tags = ReadFile(file);
        if (tags != null && tags.Remove(tag))
        {
            WriteFile(file, tags);
        }
    }

    private static void SplitKey(string key, out string file, out string tag)
    {
        int index = key.IndexOf(TagSeparator, StringComparison.Ordinal);
        if (index < 0)
        {
            file = key;
            tag = null;
        }
        else
        {
            file = key.Substring(0, index);
            tag = key.Substring(index + TagSeparator.Length);
        }
    }

    private static string FilePath(string file)
    {
        // Escaped so that any key, slashes and spaces included, names one plain file.
        return Path.Combine(FolderPath, Uri.EscapeDataString(file));
    }

    private static JsonObject ReadFile(string file)
    {
        string path = FilePath(file);
        if (!File.Exists(path))
        {
            return null;
        }
        return JsonNode.Parse(File.ReadAllText(path, Encoding.UTF8)) as JsonObject;
    }

    private static void WriteFile(string file, JsonObject tags)
    {
        Directory.CreateDirectory(FolderPath);
        File.WriteAllText(FilePath(file), tags.ToJsonString(), Encoding.UTF8);
    }

    private static bool TryReadNode(string key, out JsonNode node)
    {
        string file;
        string tag;
        SplitKey(key, out file, out tag);

        node = null;
        JsonObject tags = ReadFile(file);
        if (tags == null)
        {
            return false;
        }
        return tags.TryGetPropertyValue(tag ?? BareTag, out node);
    }

    private static void WriteNode(string key, JsonNode node)
    {
        string file;
        string tag;
        SplitKey(key, out file, out tag);

        JsonObject tags = tag == null ? null : ReadFile(file);
        if (tags == null)
        {
            tags = new JsonObject();
        }
        tags[tag ?? BareTag] = node;
        WriteFile(file, tags);
    }

    private static string ToText(object value)
    {
        if (value == null)
        {
            return null;
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static T FromText<T>(string key, JsonNode node)
    {
        if (node == null)
        {
            return default(T);
        }

        JsonValue value = node as JsonValue;
        string text;
        if (value == null || !value.TryGetValue(out text))
        {
            throw new InvalidCastException("ES: the value under '" + key + "' is a list, not a " + typeof(T).Name);
        }

        Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type == typeof(string))
        {
            return (T)(object)text;
        }
        if (type.IsEnum)
        {
            return (T)Enum.Parse(type, text);
        }
        return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
