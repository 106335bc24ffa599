// Stand-in for the maker's JSON helper (MideRel.Utils.JsonUtil), written from this project's callers:
// Newtonsoft.Json does the work.
using Newtonsoft.Json;

namespace MideRel.Utils
{
    public static class JsonUtil
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
