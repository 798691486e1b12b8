// Stand-in for MiniJSON: parses through Newtonsoft.Json into dictionaries, lists, strings, longs, doubles and bools.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    /// <summary>
    /// Only Deserialize is here; MiniJSON's Json also has Serialize.
    /// </summary>
    public static class Json
    {
        // Returns null for text that is not JSON, as MiniJSON does.
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                return ToObject(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static object ToObject(JToken token)
        {
            switch (token?.Type ?? JTokenType.Null)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JTokenType.Array:
                    return token.Select(ToObject).ToList();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
