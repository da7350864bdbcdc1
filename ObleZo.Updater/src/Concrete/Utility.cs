/*
 * Fetches and parses the update server's version XML and checks whether a URL responds.
 * GetAppServerVersionDetail builds the request URL from configuration, choosing a per-architecture
 * key on Mac, and substitutes a compact form of the build version. It then downloads the XML
 * synchronously through the DEFAULT named HttpClient and maps the first Application element into a
 * single Application. Errors are logged and turned into a null result or false rather than thrown,
 * so callers must check for those values.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ObleZo.Updater.Interface;
using ObleZo.Utilities.Model;
using System.Net.Http;
using System.Xml;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.Common.Enums;

namespace ObleZo.Updater.Concrete
{
    public class Utility : IUtility
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguration _configuration;
        private readonly IBuildInfo _buildInfo;
        private readonly ILogger<Utility> _logger;
        private readonly ISystemInfo _systemInfo;

        public Utility(
            IHttpClientFactory httpClientFactory,
            IBuildInfo buildInfo,
            IConfiguration configuration,
            ILogger<Utility> logger,
            ISystemInfo systemInfo)
        {
            _httpClientFactory = httpClientFactory;
            _buildInfo = buildInfo;
            _configuration = configuration;
            _logger = logger;
            _systemInfo = systemInfo;
        }

        /// <summary>
        /// Any failure is caught below and yields null, including a non-success status, a missing
        /// element or a non-boolean IsCriticalUpdate.
        /// </summary>
        public AppServerVersionDetail GetAppServerVersionDetail()
        {
            try
            {
                var doc = new XmlDocument();
                
                // Get architecture-specific URL
                string baseUrl = GetArchitectureSpecificUpdateUrl();
                _logger.LogInformation("Update url: {updateURL}", baseUrl);
                
                // Only the literal {version} placeholder is replaced, so a template without it is
                // used unchanged.
                var url = baseUrl.Replace("{version}", GetVersionToUseInUpdateUrl());
                _logger.LogInformation("Update url after replacing version: {url}", url);

                
                using var client = _httpClientFactory.CreateClient("DEFAULT");


                // .Result blocks the calling thread until the response arrives.
                var response = client.GetAsync(url).Result;
                _logger.LogInformation("Response status code: {StatusCode}", response.StatusCode);


                response.EnsureSuccessStatusCode();

                string responseBody = response.Content.ReadAsStringAsync().Result;
                // LoadXml throws on malformed XML, and the catch turns that into null.
                doc.LoadXml(responseBody);
                
                var rootXmlNode = doc.SelectSingleNode("Applications");
                // Only the first Application element is read, and any later ones are ignored.
                var appNode = rootXmlNode.SelectSingleNode("Application");

                var appNameXml = appNode.SelectSingleNode("Name");
                var appVersionXml = appNode.SelectSingleNode("Version");
                var downloadUrlXml = appNode.SelectSingleNode("DownloadUrl");
                var releaseNoteXml = appNode.SelectSingleNode("ReleaseNote");
                var isCriticalUpdateXml = appNode.SelectSingleNode("IsCriticalUpdate");
                var checksumXml = appNode.SelectSingleNode("Checksum");
                var zipChecksumXml = appNode.SelectSingleNode("ZipChecksum");

                return new AppServerVersionDetail()
                { Applications = [new Application()
                {
                    // ReleaseNote keeps InnerXml so that any markup survives. Both checksums are
                    // lower-cased, and Convert.ToBoolean accepts only true or false in any letter
                    // case.
                    Name = appNameXml.InnerText, 
                    Version = appVersionXml.InnerText, 
                    DownloadUrl = downloadUrlXml.InnerText, 
                    ReleaseNote = releaseNoteXml.InnerXml,
                    IsCriticalUpdate = Convert.ToBoolean(isCriticalUpdateXml.InnerText),
                    Checksum = checksumXml.InnerText.ToLower(),
                    ZipChecksum = zipChecksumXml.InnerText.ToLower()
                }]};

            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error while getting app server version detail");
                return null;
            }
            
        }

        public async Task<bool> CheckUrlAccessibility(string url)
        {
            try
            {
                using var httpClient = _httpClientFactory.CreateClient("DEFAULT");
                // A HEAD request checks reachability without downloading the body, and any 2xx
                // status counts as accessible.
                var response = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // Invalid URIs, network errors and timeouts all become false instead of
                // propagating.
                return false;
            }
        }

        private string GetVersionToUseInUpdateUrl()
        {
                        
            var version = _buildInfo.Version;
            
            var versionParts = version.Split('.');

            var firstThreeParts = versionParts.Take(3).ToArray();

            return string.Join("", firstThreeParts);

        }

        /// <summary>
        /// Gets the appropriate update URL based on the detected CPU architecture for Mac
        /// </summary>
        /// <returns>Architecture-specific update URL</returns>
        private string GetArchitectureSpecificUpdateUrl()
        {
            
            // For Mac platforms, use architecture-specific URLs
            if (_systemInfo.Platform == PLATFORM.MAC)
            {
                // The check matches a substring of the enum name, so any architecture whose name
                // contains ARM64 counts as ARM64. Everything else falls back to X64, which selects
                // config key NewUpdateVersionUrl_ARM64 or NewUpdateVersionUrl_X64.
                bool isARM64 = _systemInfo.CpuArchitecture.ToString().Contains(CPU_ARCH.ARM64.ToString());
                string arch = isARM64 ? CPU_ARCH.ARM64.ToString() : CPU_ARCH.X64.ToString();
                _logger.LogInformation("Detected Mac architecture: {arch} (CPU_ARCH: {cpuArch})", arch, _systemInfo.CpuArchitecture);

                // Try to get architecture-specific URL
                var archSpecificUrl = _configuration["NewUpdateVersionUrl_" + arch]?.Trim();
                _logger.LogInformation("Using architecture-specific URL for {arch}: {url}", arch, archSpecificUrl);

                // A missing key yields an empty string rather than null, so the later Replace call
                // does not throw.
                return archSpecificUrl ?? string.Empty;
            }
            else
            {
                // For Windows or other platforms
                return _configuration["NewUpdateVersionUrl"]?.Trim() ?? string.Empty;
            }
        }

    }
}
