/*
 * The body of an Adobe payload, pairing the schema metadata with the event entity.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class Body
    {
        [JsonProperty("xdmMeta")]
        public XdmMeta XdmMeta { get; set; }

        [JsonProperty("xdmEntity")]
        public XdmEntity XdmEntity { get; set; }
    }

}
