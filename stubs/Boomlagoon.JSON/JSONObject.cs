// Stand-in for Boomlagoon.JSON: a JSON object model read through Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
    public enum JSONValueType
    {
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOLEAN,
        NULL
    }

    public class JSONValue
    {
        public JSONValueType Type { get; }
        public string Str { get; }
        public double Number { get; }
        public JSONObject Obj { get; }
        public JSONArray Array { get; }
        public bool Boolean { get; }

        internal JSONValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Type = JSONValueType.OBJECT;
                    Obj = new JSONObject((JObject)token);
                    break;
                case JTokenType.Array:
                    Type = JSONValueType.ARRAY;
                    Array = new JSONArray((JArray)token);
                    break;
                case JTokenType.Integer:
                case JTokenType.Float:
                    Type = JSONValueType.NUMBER;
                    Number = token.Value<double>();
                    break;
                case JTokenType.Boolean:
                    Type = JSONValueType.BOOLEAN;
                    Boolean = token.Value<bool>();
                    break;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    Type = JSONValueType.NULL;
                    break;
                default:
                    Type = JSONValueType.STRING;
                    Str = token.Type == JTokenType.String ? token.Value<string>() : token.ToString();
                    break;
            }
        }
    }

    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> values;

        internal JSONArray(JArray array)
        {
            values = array.Select(t => new JSONValue(t)).ToList();
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly List<KeyValuePair<string, JSONValue>> values;

        internal JSONObject(JObject obj)
        {
            values = obj.Properties().Select(p => new KeyValuePair<string, JSONValue>(p.Name, new JSONValue(p.Value))).ToList();
        }

        // Returns null for text that is not a JSON object, as the library does.
        public static JSONObject Parse(string jsonString)
        {
            // A null string makes JsonConvert throw ArgumentNullException, which the catch below
            // does not take, so Parse(null) throws in this stub, while Boomlagoon returns null for
            // a null or empty string.
            try
            {
                JToken token = JsonConvert.DeserializeObject<JToken>(jsonString, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                return token is JObject obj ? new JSONObject(obj) : null;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
