/*
 * Describes one font in an event's font list. PostScriptNames is a single string, not a list.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class FontList
    {
        [JsonProperty("fontFamily")]
        public string FontFamily { get; set; }

        [JsonProperty("fontID")]
        public string FontID { get; set; }

        [JsonProperty("postScriptNames")]
        public string PostScriptNames { get; set; }
    }

}
