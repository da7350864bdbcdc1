/*
 * Source name, defaulting to "HLS" unless it is set.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class Source
    {
        [JsonProperty("name")]
        public string Name { get; set; } = "HLS";
    }

}
