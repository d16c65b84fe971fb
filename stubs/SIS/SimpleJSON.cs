// Stand-in for the SIS kit's SimpleJSON tree and MiniJson decoder, both over System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SIS.SimpleJSON
{
    public static class JSON
    {
        // Text that is not JSON gives a plain string node (so callers reading it get no entries).
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new JSONData(string.Empty);
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    return JSONNode.FromElement(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return new JSONData(text);
            }
        }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return null; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        public virtual void Add(string key, JSONNode item)
        {
        }

        public virtual JSONNode Remove(string key)
        {
            return null;
        }

        public virtual int AsInt
        {
            get
            {
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (int)d;
                return 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                return bool.TryParse(Value, out b) && b;
            }
            set { Value = value ? "true" : "false"; }
        }

        public JSONArray AsArray
        {
            // Anything that is not an array gives a new empty array here, where SimpleJSON returns
            // null, so callers that loop over Count just run zero times. Adding to that array
            // changes nothing in the tree.
            get { return this as JSONArray ?? new JSONArray(); }
        }

        internal abstract void Write(Utf8JsonWriter writer);

        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static implicit operator string(JSONNode node)
        {
            return (object)node == null ? null : node.Value;
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        internal static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject())
                        obj.Add(p.Name, FromElement(p.Value));
                    return obj;
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                        arr.Add(string.Empty, FromElement(item));
                    return arr;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                case JsonValueKind.Number:
                    return new JSONData(e.GetRawText(), JSONData.Kind.Number);
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONData(e.GetRawText(), JSONData.Kind.Bool);
                default:
                    return new JSONData("null", JSONData.Kind.Null);
            }
        }
    }

    public class JSONClass : JSONNode
    {
        private readonly Dictionary<string, JSONNode> _dict = new Dictionary<string, JSONNode>();
        private readonly List<string> _order = new List<string>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                // A missing key gives null here. SimpleJSON's JSONClass instead returns a
                // lazy-creator node that compares equal to null but still accepts chained reads
                // and writes. So in this stub, node[a][b] with a missing key a throws a
                // NullReferenceException.
                return _dict.TryGetValue(key, out node) ? node : null;
            }
            set { Add(key, value); }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < _order.Count ? _dict[_order[index]] : null; }
            set
            {
                if (index >= 0 && index < _order.Count)
                    _dict[_order[index]] = value;
            }
        }

        public override int Count
        {
            get { return _order.Count; }
        }

        public IEnumerable<string> Keys
        {
            get { return _order; }
        }

        public override void Add(string key, JSONNode item)
        {
            if (!_dict.ContainsKey(key))
                _order.Add(key);
            _dict[key] = item;
        }

        public override JSONNode Remove(string key)
        {
            JSONNode node;
            if (!_dict.TryGetValue(key, out node))
                return null;
            _dict.Remove(key);
            _order.Remove(key);
            return node;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (string key in _order)
            {
                writer.WritePropertyName(key);
                WriteChild(writer, _dict[key]);
            }
            writer.WriteEndObject();
        }

        internal static void WriteChild(Utf8JsonWriter writer, JSONNode node)
        {
            if ((object)node == null)
                writer.WriteNullValue();
            else
                node.Write(writer);
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < _list.Count ? _list[index] : null; }
            set
            {
                if (index >= 0 && index < _list.Count)
                    _list[index] = value;
                else
                    _list.Add(value);
            }
        }

        public override int Count
        {
            get { return _list.Count; }
        }

        // The key is ignored: array entries have none.
        public override void Add(string key, JSONNode item)
        {
            _list.Add(item);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode node in _list)
                JSONClass.WriteChild(writer, node);
            writer.WriteEndArray();
        }
    }

    // A single value: a string, a number, a bool or null, kept as its text.
    public class JSONData : JSONNode
    {
        public enum Kind { String, Number, Bool, Null }

        private string _value;
        private Kind _kind;

        public JSONData(string value) : this(value, Kind.String)
        {
        }

        public JSONData(string value, Kind kind)
        {
            _value = value ?? string.Empty;
            _kind = kind;
        }

        public JSONData(int value) : this(value.ToString(CultureInfo.InvariantCulture), Kind.Number)
        {
        }

        public override string Value
        {
            get { return _kind == Kind.Null ? string.Empty : _value; }
            set
            {
                _value = value ?? string.Empty;
                _kind = Kind.String;
            }
        }

        public override int AsInt
        {
            get { return base.AsInt; }
            set
            {
                _value = value.ToString(CultureInfo.InvariantCulture);
                _kind = Kind.Number;
            }
        }

        public override bool AsBool
        {
            get { return base.AsBool; }
            set
            {
                _value = value ? "true" : "false";
                _kind = Kind.Bool;
            }
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            switch (_kind)
            {
                case Kind.Number:
                    writer.WriteRawValue(_value);
                    break;
                case Kind.Bool:
                    writer.WriteBooleanValue(_value == "true");
                    break;
                case Kind.Null:
                    writer.WriteNullValue();
                    break;
                default:
                    writer.WriteStringValue(_value);
                    break;
            }
        }
    }
}

namespace SIS
{
    // Decodes JSON into Hashtable (objects), ArrayList (arrays), string, double, bool or null.
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return Convert(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty p in e.EnumerateObject())
                        table[p.Name] = Convert(p.Value);
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(Convert(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
