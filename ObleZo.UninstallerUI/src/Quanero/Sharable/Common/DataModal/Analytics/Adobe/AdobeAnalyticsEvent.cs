using System.Collections.Generic;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe
{
    /// <summary>
    /// One Adobe event; AdobePayload reads it into the XDM entity. A blank Timestamp is stamped
    /// when the payload is built.
    /// </summary>
    public class AdobeAnalyticsEvent(string identity, AnalyticsEventName name, string eventType, AdobeAnalyticsProperties properties)
    {
        public string Identity { get; } = identity;

        public string Event { get; } = name.ToString();

        public string EventType { get; } = eventType;

        public AdobeAnalyticsProperties Properties { get; } = properties;

        public string Timestamp { get; set; }
    }

    public interface IAdobeAnalyticsHelper
    {
        IDictionary<string, IDictionary<string, int>> GetEvents(AnalyticsEventName eventName);

        string GetEventType(AnalyticsEventName eventName);
    }
}
