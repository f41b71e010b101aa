// Stand-in for MiniJSON's Json: Serialize and Deserialize handed on to System.Text.Json, with
// MiniJSON's object shapes (Dictionary<string, object>, List<object>, long, double, string, bool, null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Returns null for null, empty or malformed text, as MiniJSON did.
        public static object Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                {
                    Write(writer, obj);
                }
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        dict[p.Name] = ToObject(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    string raw = e.GetRawText();
                    long l;
                    // An integer beyond long's range, or one written with an exponent, becomes a
                    // double here. MiniJSON instead reads every number without a '.' through
                    // Int64.TryParse, which gives 0 when that fails.
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            if (value == null)
            {
                w.WriteNullValue();
            }
            else if (value is string s)
            {
                w.WriteStringValue(s);
            }
            else if (value is bool b)
            {
                w.WriteBooleanValue(b);
            }
            else if (value is IDictionary dict)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    w.WritePropertyName(entry.Key.ToString());
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
            }
            else if (value is IList list)
            {
                w.WriteStartArray();
                foreach (object item in list)
                {
                    Write(w, item);
                }
                w.WriteEndArray();
            }
            else if (value is char c)
            {
                w.WriteStringValue(c.ToString());
            }
            else if (value is float f)
            {
                w.WriteNumberValue(f);
            }
            else if (value is double d)
            {
                w.WriteNumberValue(d);
            }
            else if (value is decimal m)
            {
                w.WriteNumberValue(m);
            }
            else if (value is int || value is uint || value is long || value is sbyte
                || value is byte || value is short || value is ushort)
            {
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is ulong ul)
            {
                w.WriteNumberValue(ul);
            }
            else
            {
                w.WriteStringValue(value.ToString());
            }
        }
    }
}
