// Replacement for LitJson: JsonReader, JsonMapper.ToObject and JsonData, handing on to Newtonsoft.Json
// (public fields and properties filled by name, as LitJson does).
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public class JsonReader
    {
        internal readonly string Json;

        public JsonReader(string json_text) => Json = json_text;
    }

    public static class JsonMapper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        public static T ToObject<T>(JsonReader reader) => ToObject<T>(reader.Json);

        public static T ToObject<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        // Date strings stay strings here, as in LitJson.
        public static JsonData ToObject(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return new JsonData(JToken.ReadFrom(reader));
        }
    }

    public class JsonData
    {
        private readonly JToken _token;

        internal JsonData(JToken token) => _token = token;

        public JsonData this[string prop_name] => new JsonData(_token[prop_name]);

        public JsonData this[int index] => new JsonData(_token[index]);

        public int Count => _token is JContainer container ? container.Count : 0;

        // A value gives its text (numbers invariant), an object or array its JSON, null an empty string.
        public override string ToString()
        {
            if (_token is JValue value)
                return value.Value == null ? "" : System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            return _token?.ToString(Formatting.None) ?? "";
        }
    }
}
