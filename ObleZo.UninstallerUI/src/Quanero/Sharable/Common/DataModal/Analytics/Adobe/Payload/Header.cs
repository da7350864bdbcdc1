/*
 * Payload header carrying the schema reference, organization and dataset IDs, and the source name.
 * AdobePayload fills it from configuration.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class Header
    {
        [JsonProperty("schemaRef")]
        public SchemaRef SchemaRef { get; set; }

        [JsonProperty("imsOrgId")]
        public string ImsOrgId { get; set; }

        [JsonProperty("datasetId")]
        public string DatasetId { get; set; }

        [JsonProperty("source")]
        public Source Source { get; set; }
    }

}
