/*
 * Body metadata holding only a schema reference.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{
    public class XdmMeta
    {
        [JsonProperty("schemaRef")]
        public SchemaRef SchemaRef { get; set; }
    }
}
