using System.Text.Json;

namespace WelbeBex.Xplat
{
    /// <summary>
    /// A flat JSON object built one string member at a time.
    /// </summary>
    public class JSONObject
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Setting a key again replaces its value and keeps its place.
        /// </summary>
        public void SetString(string key, string value) => values[key] = value;

        public string ToJSONString() => JsonSerializer.Serialize(values);
    }
}
