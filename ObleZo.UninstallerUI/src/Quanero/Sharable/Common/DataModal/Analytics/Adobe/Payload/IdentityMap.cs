/*
 * Wraps the identity keys, serialized as an array under "key".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class IdentityMap
    {
        [JsonProperty("key")]
        public List<Key> Key { get; set; }
    }

}
