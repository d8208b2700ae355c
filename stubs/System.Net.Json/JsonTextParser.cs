// Stand-in for System.Net.Json's JsonTextParser: reads JSON text through Newtonsoft.Json into JsonObjects.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Net.Json
{
    public class JsonTextParser
    {
        public JsonObject Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.ReadFrom(reader);
                while (reader.Read())
                    if (reader.TokenType != JsonToken.Comment)
                        throw new JsonReaderException("Additional text after the JSON value.");
                return Convert(null, token);
            }
        }

        private static JsonObject Convert(string name, JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var o = new JsonObjectCollection(name);
                    foreach (var p in ((JObject)token).Properties()) o.Add(Convert(p.Name, p.Value));
                    return o;
                case JTokenType.Array:
                    var a = new JsonArrayCollection(name);
                    foreach (var t in token) a.Add(Convert(null, t));
                    return a;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JsonNumericValue(name, (double)token);
                case JTokenType.String:
                    return new JsonStringValue(name, (string)token);
                case JTokenType.Boolean:
                    return new JsonBooleanValue(name, (bool)token);
                case JTokenType.Null:
                    return new JsonNullValue(name);
                default:
                    throw new JsonReaderException("Unexpected JSON token: " + token.Type);
            }
        }
    }
}
