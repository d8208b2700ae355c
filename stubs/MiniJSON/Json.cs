// Stand-in for MiniJSON (Json.Deserialize/Serialize with plain dictionaries and lists), handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        // Dictionary<string, object>, List<object>, long, double, string, bool or null; null for malformed text.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    return ToPlain(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj, Formatting.None);

        private static object ToPlain(JToken t)
        {
            switch (t)
            {
                case JObject o: return o.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JArray a: return a.Select(ToPlain).ToList();
                case JValue v when v.Type == JTokenType.Integer: return v.Value is long l ? l : (object)(double)v;
                case JValue v when v.Type == JTokenType.Float: return (double)v;
                case JValue v: return v.Value;
                default: return null;
            }
        }
    }
}
