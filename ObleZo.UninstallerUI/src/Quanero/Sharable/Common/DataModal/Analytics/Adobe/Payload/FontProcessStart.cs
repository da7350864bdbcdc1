/*
 * Holds a single integer, serialized under the key "value".
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class FontProcessStart
    {
        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
