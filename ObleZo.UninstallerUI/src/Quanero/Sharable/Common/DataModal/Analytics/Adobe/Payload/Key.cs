/*
 * One identity entry. Primary is a bool, while the state and the id are free strings.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class Key
    {
        [JsonProperty("authenticatedState")]
        public string AuthenticatedState { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("primary")]
        public bool Primary { get; set; }
    }

}
