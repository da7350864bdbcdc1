/*
 * Holds API-call details that Newtonsoft.Json writes under the camel-case keys in the attributes.
 * Every field is a string, including the success flag and the count, so callers must format these
 * values themselves.
 */
using System;
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class ApiDetails
    {
        [JsonProperty("processingFor")]
        public string ProcessingFor { get; set; }

        [JsonProperty("userJustification")]
        public string UserJustification { get; set; }

        [JsonProperty("otherJustification")]
        public string OtherJustification { get; set; }

        [JsonProperty("success")]
        public string Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("syncServiceCount")]
        public string SyncServiceCount { get; set; }

        /// <summary>
        /// Defaults to "HLS" when the caller does not set it.
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; } = "HLS";

        /// <summary>
        /// Set once at construction to the current UTC time with millisecond precision and a
        /// literal Z suffix, not at serialization time.
        /// </summary>
        [JsonProperty("timeOfEvent")]
        public string TimeOfEvent { get; set; } = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
    }

}
