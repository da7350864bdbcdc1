/*
 * User-identity fields for an analytics event. Newtonsoft.Json writes each one under the
 * camel-case key in its attribute. All values are strings, including the trial flag, and any
 * property left unset is written as null.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class UserInfo
    {
        [JsonProperty("anonymisedID")]
        public string AnonymisedID { get; set; }

        [JsonProperty("ecid")]
        public string Ecid { get; set; }

        [JsonProperty("encryptedUserEmail")]
        public string EncryptedUserEmail { get; set; }

        [JsonProperty("globalCustId")]
        public string GlobalCustId { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        [JsonProperty("oAuthId")]
        public string OAuthId { get; set; }

        [JsonProperty("userOnTrial")]
        public string UserOnTrial { get; set; }

        [JsonProperty("userRole")]
        public string UserRole { get; set; }

        [JsonProperty("userSapId")]
        public string UserSapId { get; set; }
    }

}
