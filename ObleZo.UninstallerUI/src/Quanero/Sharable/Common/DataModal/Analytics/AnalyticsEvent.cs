using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics
{
    public enum AnalyticsEventName
    {
        UninstallObleZo,
        ProcessFontStart,
        ProcessFontFinish,
        SyncStatus
    }

    /// <summary>
    /// The properties of a Heap event; null values are left out when serialized that way.
    /// </summary>
    public class AnalyticsProperties
    {
        [JsonProperty("os")]
        public string OS { get; set; }

        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("clientVersion")]
        public string ClientVersion { get; set; }

        [JsonProperty("appName")]
        public string AppName { get; set; }

        [JsonProperty("arch")]
        public string Arch { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceID { get; set; }

        [JsonProperty("userJustification")]
        public string UserJustification { get; set; }

        [JsonProperty("otherJustification")]
        public string OtherJustification { get; set; }
    }

    /// <summary>
    /// One Heap event: who, which event (its enum name) and its properties.
    /// </summary>
    public class AnalyticsEvent(string identity, AnalyticsEventName name, AnalyticsProperties properties)
    {
        [JsonProperty("identity")]
        public string Identity { get; } = identity;

        [JsonProperty("event")]
        public string Event { get; } = name.ToString();

        [JsonProperty("properties")]
        public AnalyticsProperties Properties { get; } = properties;
    }

    /// <summary>
    /// The Heap request body: the app id and the events.
    /// </summary>
    public class HeapPayload(string appId, IList<AnalyticsEvent> events)
    {
        [JsonProperty("app_id")]
        public string AppId { get; } = appId;

        [JsonProperty("events")]
        public IList<AnalyticsEvent> Events { get; } = events;
    }
}
