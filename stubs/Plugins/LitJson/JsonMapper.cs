// Stands in for LitJson's JsonMapper (LitJson is not served by any registry): ToObject<T>, the one member the game
// calls (AudioConfig.Create), hands the parsing to Newtonsoft.Json, which fills public fields and properties by
// name as LitJson does.
using Newtonsoft.Json;

namespace LitJson
{
    public class JsonMapper
    {
        public static T ToObject<T>(string json)
        {
            // Malformed JSON throws Newtonsoft's JsonReaderException here, not LitJson's
            // JsonException.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
