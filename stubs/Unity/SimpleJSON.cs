// Stand-in for the SimpleJSON library: JSONNode over Newtonsoft.Json's JToken; a missing key gives a
// node that equals null, can be indexed further and, when set, adds itself to its parent.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }

    public class JSONNode
    {
        internal JToken token;
        private JSONNode parent;
        private string key;

        internal JSONNode(JToken token) { this.token = token; }

        private static bool IsNull(object o) { return o is null || (o is JSONNode n && (n.token == null || n.token.Type == JTokenType.Null)); }

        // Like SimpleJSON, text that is not JSON (an empty answer, an HTML page) gives a missing node.
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(aJSON ?? "")) { DateParseHandling = DateParseHandling.None })
                    return new JSONNode(JToken.ReadFrom(reader));
            }
            catch (JsonException) { return new JSONNode(null); }
        }

        public JSONNode this[string aKey]
        {
            get
            {
                if (token is JObject o && o.TryGetValue(aKey, out var t)) return new JSONNode(t);
                return new JSONNode(null) { parent = this, key = aKey };
            }
            set { AsObject()[aKey] = value?.token ?? JValue.CreateNull(); }
        }

        public JSONNode this[int aIndex]
        {
            get { return token is JArray a && aIndex >= 0 && aIndex < a.Count ? new JSONNode(a[aIndex]) : new JSONNode(null); }
        }

        public int Count { get { return token is JContainer c ? c.Count : 0; } }

        public string Value
        {
            get
            {
                // An object or array node gives null here, where SimpleJSON gives an empty string.
                if (!(token is JValue v) || v.Type == JTokenType.Null) return null;
                return v.Type == JTokenType.String ? (string)v.Value : v.ToString(Formatting.None);
            }
        }

        public int AsInt { get { int.TryParse(Value, out var i); return i; } }

        public bool AsBool { set { Set(new JValue(value)); } }

        // A missing node becomes an object in its parent (created in turn if missing too).
        private JObject AsObject()
        {
            if (token is JObject o) return o;
            // Setting a key on a node that holds a string, number, bool or array throws here,
            // unlike SimpleJSON, where such nodes ignore the set.
            if (token != null && token.Type != JTokenType.Null) throw new InvalidOperationException("JSON node is not an object");
            o = new JObject();
            Set(o);
            return o;
        }

        private void Set(JToken value)
        {
            if (parent is null) { token = value; return; }
            var o = parent.AsObject();
            o[key] = value;
            token = o[key];
        }

        public override string ToString() { return token == null ? "" : token.ToString(Formatting.None); }

        public static implicit operator string(JSONNode d) { return d?.Value; }
        public static implicit operator JSONNode(string s) { return new JSONNode(s == null ? null : new JValue(s)); }

        public static bool operator ==(JSONNode a, object b) { return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return IsNull(this) ? 0 : base.GetHashCode(); }
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() : base(new JObject()) { }

        public void Add(string aKey, JSONNode aItem) { this[aKey] = aItem; }
    }
}
