/*
 * Describes the running app and device for an analytics event, serialized under the camel-case
 * keys shown.
 */
using Newtonsoft.Json;

namespace Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload
{

    public class AppDetails
    {
        [JsonProperty("appName")]
        public string AppName { get; set; }

        [JsonProperty("arch")]
        public string Arch { get; set; }

        [JsonProperty("clientVersion")]
        public string ClientVersion { get; set; }

        [JsonProperty("cpuType")]
        public string CpuType { get; set; }

        [JsonProperty("deviceID")]
        public string DeviceID { get; set; }

        [JsonProperty("operatingSystem")]
        public string OperatingSystem { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("installationId")]
        public string InstallationId { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so each instance is built with all eight values.
        /// The version parameter fills ClientVersion and os fills OperatingSystem, because their
        /// names differ from the properties.
        /// </summary>
        public AppDetails(string appName, string arch, string version, string cpuType, string deviceID, string os, string platform, string installationId)
        {
            AppName = appName;
            Arch = arch;
            ClientVersion = version;
            CpuType = cpuType;
            DeviceID = deviceID;
            OperatingSystem = os;
            Platform = platform;
            InstallationId = installationId;
        }
    }
}
