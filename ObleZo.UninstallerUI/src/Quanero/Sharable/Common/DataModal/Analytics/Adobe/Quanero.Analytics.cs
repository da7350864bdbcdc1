/*
 * Assembles Adobe analytics payloads and maps event names to their Adobe event blocks.
 * AdobePayload takes the configuration and an event, and its constructor builds a Header and a
 * Body once from these two inputs. Both are get-only, so the payload is fixed after construction
 * and is serialized as { header, body }. AdobeAnalyticsHelper turns an AnalyticsEventName into the
 * "events" dictionary and the event type string for the event's properties. Names it does not know
 * fall back to the enum's own name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Quanero.Sharable.Common.DataModal.Configurations.Analytics;
using Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe
{
    public class AdobePayload
    {
        /// <summary>
        /// Both fields must be assigned before GetHeader and GetBody run, because those methods
        /// read them.
        /// </summary>
        private readonly AdobeAnalyticsConfigOptions _config;
        private readonly AdobeAnalyticsEvent analyticsEvent;

        [JsonProperty("header")]
        public Header Header { get; }

        [JsonProperty("body")]
        public Body Body { get; }

        /// <summary>
        /// The order matters. The fields are set first, then Header, then Body. A null config or
        /// event throws while the payload is being built.
        /// </summary>
        public AdobePayload(AdobeAnalyticsConfigOptions config, AdobeAnalyticsEvent analyticsEvent)
        {
            _config = config;
            this.analyticsEvent = analyticsEvent;
            Header = GetHeader();
            Body = GetBody();
        }

        private Header GetHeader()
        {
            return new Header()
            {
                SchemaRef = GetSchemaRef(),
                Source = new Source(){Name = _config.SourceName},
                DatasetId = _config.DataSetID,
                ImsOrgId = _config.OrgId,
            };
        }

        private Body GetBody()
        {
            return new Body()
            {
                XdmMeta = GetXdmMeta(),
                XdmEntity = GetXdmEntity()
            };
        }

        /// <summary>
        /// Each call creates a new object, so the header and xdmMeta get separate but equal schema
        /// references.
        /// </summary>
        private SchemaRef GetSchemaRef()
        {
            return new()
            {
                Id = _config.SchemaRefID,
                ContentType = "application/vnd.adobe.xed-full+json;version=1.0"
            };
        }

        private XdmMeta GetXdmMeta()
        {
            return new XdmMeta()
            { 
                SchemaRef = GetSchemaRef(),
            };
        }

        /// <summary>
        /// The entity always carries one fixed identity key, whatever the event is. The timestamp
        /// is the event's own value unless that value is null, empty or whitespace, in which case
        /// it is the current UTC time in the same millisecond Z format used by ApiDetails.
        /// </summary>
        private XdmEntity GetXdmEntity()
        {
            return new XdmEntity()
            {
                _Id = "/uri-reference",
                AdobeAnalyticsProperties = analyticsEvent.Properties,
                EventType = analyticsEvent.EventType,
                IdentityMap = new IdentityMap()
                {
                    Key = new List<Key>
                    {
                        new Key()
                        {
                            AuthenticatedState = "ambiguous",
                            Id = "Sample value",
                            Primary = false
                        }
                    }
                },
                Timestamp = string.IsNullOrWhiteSpace(analyticsEvent.Timestamp) ? DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") : analyticsEvent.Timestamp
            };
        }
    }

    /// <summary>
    /// Custom properties sent inside the entity. Events holds the dictionary produced by
    /// AdobeAnalyticsHelper.GetEvents, for example {"fontProcessStart":{"value":1}}.
    /// </summary>
    public class AdobeAnalyticsProperties
    {
        [JsonProperty("apiDetails")]
        public ApiDetails ApiDetails { get; set; }

        [JsonProperty("appDetails")]
        public AppDetails AppDetails { get; set; }

        [JsonProperty("fontList")]
        public List<FontList> FontList { get; set; }

        [JsonProperty("userInfo")]
        public UserInfo UserInfo { get; set; }

        [JsonProperty("userOrganization")]
        public UserOrganization UserOrganization { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so an event without events serializes as {} rather than
        /// null.
        /// </summary>
        [JsonProperty("events")]
        public IDictionary<string, IDictionary<string, int>> Events { get; set; } = new Dictionary<string, IDictionary<string, int>>();
    }
    
    public class AdobeAnalyticsHelper : IAdobeAnalyticsHelper
    {
        /// <summary>
        /// Every entry points to the same static Value dictionary, and that dictionary is
        /// initialized before this instance field because static initializers run first. GetEvents
        /// returns these stored dictionaries themselves, so changing a returned dictionary changes
        /// later results.
        /// </summary>
        private readonly Dictionary<AnalyticsEventName, IDictionary<string, IDictionary<string, int>>> adobeAnalyticsEvents = new Dictionary<AnalyticsEventName, IDictionary<string, IDictionary<string, int>>>()
        {
            { AnalyticsEventName.ProcessFontStart, new Dictionary<string, IDictionary<string, int>>(){{"fontProcessStart",Value}} },
            { AnalyticsEventName.ProcessFontFinish, new Dictionary<string, IDictionary<string, int>>(){ 
                    { "fontProcessFinish", Value }
                }
            },
            { AnalyticsEventName.UninstallObleZo, new Dictionary<string, IDictionary<string, int>>(){ { "mtUninstallationFinish", Value } }},
            { AnalyticsEventName.SyncStatus, new Dictionary<string, IDictionary<string, int>>(){ { "syncStatus", Value } }}
        };
        
        /// <summary>
        /// Event type strings sent as eventType. They must stay in step with the keys of the events
        /// map above.
        /// </summary>
        private Dictionary<AnalyticsEventName,string> adobeAnalyticsEventType = new Dictionary<AnalyticsEventName, string>()
        {
            { AnalyticsEventName.ProcessFontStart, "font process start" },
            { AnalyticsEventName.ProcessFontFinish, "font process finish" },
            { AnalyticsEventName.UninstallObleZo, "mt uninstallation finish" },
            { AnalyticsEventName.SyncStatus, "sync status" },
        };

        /// <summary>
        /// A single shared {"value": 1} instance used by every event block, including the fallback
        /// blocks built in GetEvents.
        /// </summary>
        private static IDictionary<string, int> Value = new Dictionary<string, int>(){ { "value", 1 } };

        public IDictionary<string, IDictionary<string, int>> GetEvents(AnalyticsEventName eventName)
        {
            // A name missing from the map produces a new block keyed by the enum name. For
            // example, an unmapped name N gives {"N":{"value":1}}.
            if (adobeAnalyticsEvents.ContainsKey(eventName))
            {
                return adobeAnalyticsEvents[eventName];
            }

            return new Dictionary<string, IDictionary<string, int>>(){ { eventName.ToString(), Value } };
        }

        /// <summary>
        /// A name missing from the map returns the enum member's name unchanged instead of a spaced
        /// phrase.
        /// </summary>
        public string GetEventType(AnalyticsEventName eventName)
        {
            if (adobeAnalyticsEventType.ContainsKey(eventName))
            {
                return adobeAnalyticsEventType[eventName];
            }

            return eventName.ToString();
        }
    }
}
