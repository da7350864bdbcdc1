/*
 * The event entity of an Adobe payload: an id, the custom properties block, the event type, the
 * identities and a timestamp string.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class XdmEntity
    {
        [JsonProperty("_id")]
        public string _Id { get; set; }

        /// <summary>
        /// The JSON key differs from the property name, so any rename must keep the attribute as it
        /// is.
        /// </summary>
        [JsonProperty("_vallaniaimaginginc")]
        public AdobeAnalyticsProperties AdobeAnalyticsProperties { get; set; }

        [JsonProperty("eventType")]
        public string EventType { get; set; }

        [JsonProperty("identityMap")]
        public IdentityMap IdentityMap { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
    }

}
