// Stand-in for the MiniJSON helper the game calls, handing the work to System.Text.Json.
// Decoding gives Hashtable for objects, ArrayList for arrays, double for every number, string,
// bool and null; text that is not valid JSON gives null. Encoding writes ASCII only (anything
// outside printable ASCII becomes \uXXXX) because the game sends request bodies as ASCII bytes.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
    public static object JsonDecode(string json)
    {
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json ?? string.Empty))
                return Read(document.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// IDictionary as an object, IList (arrays included) as an array, strings, numbers, bools and
    /// null; any other value as the string of its ToString().
    /// </summary>
    public static string JsonEncode(object json)
    {
        var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
            Write(writer, json);
        return Encoding.ASCII.GetString(stream.ToArray());
    }

    private static object Read(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var table = new Hashtable();
                foreach (JsonProperty property in element.EnumerateObject())
                    table[property.Name] = Read(property.Value);
                return table;
            case JsonValueKind.Array:
                var list = new ArrayList();
                foreach (JsonElement item in element.EnumerateArray())
                    list.Add(Read(item));
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }

    private static void Write(Utf8JsonWriter writer, object value)
    {
        if (value == null)
            writer.WriteNullValue();
        else if (value is string || value is char || value is Enum)
            writer.WriteStringValue(value.ToString());
        else if (value is bool)
            writer.WriteBooleanValue((bool)value);
        else if (value is IDictionary)
        {
            writer.WriteStartObject();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WritePropertyName(entry.Key.ToString());
                Write(writer, entry.Value);
            }
            writer.WriteEndObject();
        }
        else if (value is IEnumerable)
        {
            writer.WriteStartArray();
            foreach (object item in (IEnumerable)value)
                Write(writer, item);
            writer.WriteEndArray();
        }
        else if (value is double || value is float)
            writer.WriteNumberValue(Convert.ToDouble(value));
        else if (value is IConvertible && ((IConvertible)value).GetTypeCode() >= TypeCode.SByte && ((IConvertible)value).GetTypeCode() <= TypeCode.Decimal)
            writer.WriteNumberValue(Convert.ToDecimal(value));
        else
            writer.WriteStringValue(value.ToString());
    }
}
