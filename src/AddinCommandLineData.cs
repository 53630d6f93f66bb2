/*
 * A key and value pair that is read from or written as JSON using the lowercase property names
 * "key" and "value".
 */
using Newtonsoft.Json;

namespace Evritra.Voice.Utilities.Addin
{
    public class AddinCommandLineData
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
