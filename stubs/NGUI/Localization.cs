// Stand-in for the NGUI UI library: the text of each key in the current language. A language's
// texts come from the Resources TextAsset "Localization/<language>", one "KEY = text" per line
// ("\n" in a text stands for a line break). Without that file, or for a key it lacks, Get
// returns the key itself.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Localization
{
    private static Localization _instance;

    private string _currentLanguage = "English";
    private Dictionary<string, string> _texts;

    /// <summary>
    /// The one Localization, made on first use.
    /// </summary>
    public static Localization instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Localization();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The language texts come from; "English" at first. Setting another language loads its file
    /// and has every enabled UILocalize label write its text again.
    /// </summary>
    public string currentLanguage
    {
        get
        {
            return _currentLanguage;
        }
        set
        {
            if (value == _currentLanguage && _texts != null)
            {
                return;
            }
            _currentLanguage = value;
            _texts = null;
            UnityEngine.Object[] labels = UnityEngine.Object.FindObjectsOfType(typeof(UILocalize));
            foreach (UnityEngine.Object label in labels)
            {
                UILocalize localize = label as UILocalize;
                if (localize != null && localize.enabled)
                {
                    localize.Localize();
                }
            }
        }
    }

    /// <summary>
    /// The key's text in the current language, or the key itself when it has none.
    /// </summary>
    public string Get(string key)
    {
        if (key == null)
        {
            return null;
        }
        string text;
        if (Texts.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    /// <summary>
    /// instance.Get(key).
    /// </summary>
    public static string Localize(string key)
    {
        return instance.Get(key);
    }

    private Dictionary<string, string> Texts
    {
        get
        {
            if (_texts == null)
            {
                _texts = Load(_currentLanguage);
            }
            return _texts;
        }
    }

    private static Dictionary<string, string> Load(string language)
    {
        Dictionary<string, string> texts = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(language))
        {
            return texts;
        }
        TextAsset asset = Resources.Load("Localization/" + language) as TextAsset;
        if (asset == null || asset.text == null)
        {
            return texts;
        }
        string[] lines = asset.text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        foreach (string line in lines)
        {
            int equals = line.IndexOf('=');
            if (equals <= 0)
            {
                continue;
            }
            string key = line.Substring(0, equals).Trim();
            if (key.Length == 0)
            {
                continue;
            }
            string text = line.Substring(equals + 1).Trim().Replace("\\n", "\n");
            texts[key] = text;
        }
        return texts;
    }
}
