/*
 * Holds only the company name, under "companyName".
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class UserOrganization
    {
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }
    }

}
