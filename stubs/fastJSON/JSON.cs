// Stand-in for fastJSON's JSON class: writes objects as JSON through Newtonsoft.Json.
using Newtonsoft.Json;

namespace fastJSON
{
    public static class JSON
    {
        public static string ToJSON(object obj) => JsonConvert.SerializeObject(obj);
    }
}
