// Stand-in for the MiniJSON helper the game calls: a small, real JSON reader and writer.
// Decoding gives Hashtable for objects, ArrayList for arrays, double for every number, string,
// bool and null; text that is not valid JSON gives null. Encoding writes ASCII only (anything
// outside printable ASCII becomes \uXXXX) because the game sends request bodies as ASCII bytes.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

public class MiniJSON
{
    private const int MaxDepth = 512;

    /// <summary>
    /// Parses JSON text. Returns Hashtable, ArrayList, double, string, bool or null;
    /// returns null as well when the text is not valid JSON.
    /// </summary>
    public static object JsonDecode(string json)
    {
        if (json == null)
        {
            return null;
        }

        Parser parser = new Parser(json);
        object value;
        if (!parser.TryParseDocument(out value))
        {
            return null;
        }
        return value;
    }

    /// <summary>
    /// Writes a value as JSON: IDictionary as an object, IList (arrays included) as an array,
    /// strings, numbers (invariant culture), bools and null. Other values are written as the
    /// string of their ToString().
    /// </summary>
    public static string JsonEncode(object json)
    {
        StringBuilder builder = new StringBuilder();
        WriteValue(builder, json, 0);
        return builder.ToString();
    }

    #region Writer

    private static void WriteValue(StringBuilder builder, object value, int depth)
    {
        if (depth > MaxDepth)
        {
            throw new InvalidOperationException("MiniJSON: value nested too deeply (a cycle?)");
        }

        if (value == null)
        {
            builder.Append("null");
        }
        else if (value is string)
        {
            WriteString(builder, (string)value);
        }
        else if (value is char)
        {
            WriteString(builder, value.ToString());
        }
        else if (value is bool)
        {
            builder.Append((bool)value ? "true" : "false");
        }
        else if (value is IDictionary)
        {
            WriteObject(builder, (IDictionary)value, depth);
        }
        else if (value is IList)
        {
            WriteArray(builder, (IList)value, depth);
        }
        else if (value is Enum)
        {
            WriteString(builder, value.ToString());
        }
        else if (IsNumber(value))
        {
            WriteNumber(builder, value);
        }
        else if (value is IEnumerable)
        {
            ArrayList items = new ArrayList();
            foreach (object item in (IEnumerable)value)
            {
                items.Add(item);
            }
            WriteArray(builder, items, depth);
        }
        else
        {
            WriteString(builder, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    private static void WriteObject(StringBuilder builder, IDictionary dictionary, int depth)
    {
        builder.Append('{');
        bool first = true;
        foreach (DictionaryEntry entry in dictionary)
        {
            if (!first)
            {
                builder.Append(',');
            }
            first = false;
            WriteString(builder, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
            builder.Append(':');
            WriteValue(builder, entry.Value, depth + 1);
        }
        builder.Append('}');
    }

    private static void WriteArray(StringBuilder builder, IList list, int depth)
    {
        builder.Append('[');
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0)
            {
                builder.Append(',');
            }
            WriteValue(builder, list[i], depth + 1);
        }
        builder.Append(']');
    }

    private static void WriteString(StringBuilder builder, string text)
    {
        builder.Append('"');
        foreach (char c in text)
        {
            switch (c)
            {
                case '"':
                    builder.Append("\\\"");
                    break;
                case '\\':
                    builder.Append("\\\\");
                    break;
                case '\b':
                    builder.Append("\\b");
                    break;
                case '\f':
                    builder.Append("\\f");
                    break;
                case '\n':
                    builder.Append("\\n");
                    break;
                case '\r':
                    builder.Append("\\r");
                    break;
                case '\t':
                    builder.Append("\\t");
                    break;
                default:
                    if (c < 0x20 || c > 0x7E)
                    {
                        builder.Append("\\u");
                        builder.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                    break;
            }
        }
        builder.Append('"');
    }

    private static bool IsNumber(object value)
    {
        return value is sbyte || value is byte || value is short || value is ushort
            || value is int || value is uint || value is long || value is ulong
            || value is float || value is double || value is decimal;
    }

    private static void WriteNumber(StringBuilder builder, object value)
    {
        if (value is double)
        {
            double d = (double)value;
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                // JSON has no NaN or infinity.
                builder.Append("null");
                return;
            }
            builder.Append(d.ToString("R", CultureInfo.InvariantCulture));
        }
        else if (value is float)
        {
            float f = (float)value;
            if (float.IsNaN(f) || float.IsInfinity(f))
            {
                builder.Append("null");
                return;
            }
            builder.Append(f.ToString("R", CultureInfo.InvariantCulture));
        }
        else
        {
            builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    #endregion

    #region Reader

    private class Parser
    {
        private readonly string _text;
        private int _position;

        public Parser(string text)
        {
            _text = text;
            _position = 0;
        }

        public bool TryParseDocument(out object value)
        {
            // A leading byte order mark (text read from a UTF-8 file) is ignored.
            if (_position < _text.Length && _text[_position] == '\uFEFF')
            {
                _position++;
            }
            SkipWhitespace();
            if (!TryParseValue(out value, 0))
            {
                return false;
            }
            SkipWhitespace();
            return _position == _text.Length;
        }

        private void SkipWhitespace()
        {
            while (_position < _text.Length)
            {
                char c = _text[_position];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                {
                    _position++;
                }
                else
                {
                    break;
                }
            }
        }

        private bool TryParseValue(out object value, int depth)
        {
            value = null;
            if (depth > MaxDepth || _position >= _text.Length)
            {
                return false;
            }

            char c = _text[_position];
            switch (c)
            {
                case '{':
                    return TryParseObject(out value, depth);
                case '[':
                    return TryParseArray(out value, depth);
                case '"':
                    string text;
                    bool ok = TryParseString(out text);
                    value = text;
                    return ok;
                case 't':
                    value = true;
                    return TryConsumeWord("true");
                case 'f':
                    value = false;
                    return TryConsumeWord("false");
                case 'n':
                    value = null;
                    return TryConsumeWord("null");
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                    {
                        double number;
                        bool parsed = TryParseNumber(out number);
                        value = number;
                        return parsed;
                    }
                    return false;
            }
        }

        private bool TryConsumeWord(string word)
        {
            if (string.CompareOrdinal(_text, _position, word, 0, word.Length) != 0)
            {
                return false;
            }
            _position += word.Length;
            return true;
        }

        private bool TryParseObject(out object value, int depth)
        {
            value = null;
            Hashtable table = new Hashtable();
            _position++; // '{'
            SkipWhitespace();
            if (_position < _text.Length && _text[_position] == '}')
            {
                _position++;
                value = table;
                return true;
            }

            while (true)
            {
                SkipWhitespace();
                if (_position >= _text.Length || _text[_position] != '"')
                {
                    return false;
                }
                string key;
                if (!TryParseString(out key))
                {
                    return false;
                }
                SkipWhitespace();
                if (_position >= _text.Length || _text[_position] != ':')
                {
                    return false;
                }
                _position++;
                SkipWhitespace();
                object item;
                if (!TryParseValue(out item, depth + 1))
                {
                    return false;
                }
                table[key] = item;
                SkipWhitespace();
                if (_position >= _text.Length)
                {
                    return false;
                }
                char c = _text[_position++];
                if (c == '}')
                {
                    value = table;
                    return true;
                }
                if (c != ',')
                {
                    return false;
                }
            }
        }

        private bool TryParseArray(out object value, int depth)
        {
            value = null;
            ArrayList list = new ArrayList();
            _position++; // '['
            SkipWhitespace();
            if (_position < _text.Length && _text[_position] == ']')
            {
                _position++;
                value = list;
                return true;
            }

            while (true)
            {
                SkipWhitespace();
                object item;
                if (!TryParseValue(out item, depth + 1))
                {
                    return false;
                }
                list.Add(item);
                SkipWhitespace();
                if (_position >= _text.Length)
                {
                    return false;
                }
                char c = _text[_position++];
                if (c == ']')
                {
                    value = list;
                    return true;
                }
                if (c != ',')
                {
                    return false;
                }
            }
        }

        private bool TryParseString(out string value)
        {
            value = null;
            StringBuilder builder = new StringBuilder();
            _position++; // opening quote
            while (_position < _text.Length)
            {
                char c = _text[_position++];
                if (c == '"')
                {
                    value = builder.ToString();
                    return true;
                }
                if (c < 0x20)
                {
                    // Raw control characters are not allowed inside a JSON string.
                    return false;
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (_position >= _text.Length)
                {
                    return false;
                }
                char escape = _text[_position++];
                switch (escape)
                {
                    case '"':
                        builder.Append('"');
                        break;
                    case '\\':
                        builder.Append('\\');
                        break;
                    case '/':
                        builder.Append('/');
                        break;
                    case 'b':
                        builder.Append('\b');
                        break;
                    case 'f':
                        builder.Append('\f');
                        break;
                    case 'n':
                        builder.Append('\n');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 't':
                        builder.Append('\t');
                        break;
                    case 'u':
                        if (_position + 4 > _text.Length)
                        {
                            return false;
                        }
                        int code;
                        if (!int.TryParse(_text.Substring(_position, 4), NumberStyles.AllowHexSpecifier,
                            CultureInfo.InvariantCulture, out code))
                        {
                            return false;
                        }
                        builder.Append((char)code);
                        _position += 4;
                        break;
                    default:
                        return false;
                }
            }
            return false;
        }

        private bool TryParseNumber(out double value)
        {
            value = 0;
            int start = _position;
            if (_text[_position] == '-')
            {
                _position++;
            }
            // Integer part: "0" or a digit 1-9 followed by digits.
            if (_position >= _text.Length || !IsDigit(_text[_position]))
            {
                return false;
            }
            if (_text[_position] == '0')
            {
                _position++;
            }
            else
            {
                while (_position < _text.Length && IsDigit(_text[_position]))
                {
                    _position++;
                }
            }
            // Fraction.
            if (_position < _text.Length && _text[_position] == '.')
            {
                _position++;
                if (_position >= _text.Length || !IsDigit(_text[_position]))
                {
                    return false;
                }
                while (_position < _text.Length && IsDigit(_text[_position]))
                {
                    _position++;
                }
            }
            // Exponent.
            if (_position < _text.Length && (_text[_position] == 'e' || _text[_position] == 'E'))
            {
                _position++;
                if (_position < _text.Length && (_text[_position] == '+' || _text[_position] == '-'))
                {
                    _position++;
                }
                if (_position >= _text.Length || !IsDigit(_text[_position]))
                {
                    return false;
                }
                while (_position < _text.Length && IsDigit(_text[_position]))
                {
                    _position++;
                }
            }
            return double.TryParse(_text.Substring(start, _position - start), NumberStyles.Float,
                CultureInfo.InvariantCulture, out value);
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }

    #endregion
}
