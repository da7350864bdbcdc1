/*
 * Reads the optional proxy for HTTP requests. ProxyFilePath looks up the file's location in
 * configuration, ReadCredentialsFromFile turns that JSON file into ProxyCredentials, and
 * ValidateProxyObject decides whether the result is usable. A missing or unreadable file comes
 * back as null rather than as an exception, and null fails validation.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.Common.Interface
{
    public interface IAppConfigManager
    {
        string GetValue(string key);
    }

    /// <summary>A proxy to send the HTTP requests through.</summary>
    public class ProxyCredentials
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public interface ICommonUtility
    {
        string ProxyFilePath();

        /// <summary>The proxy read from the JSON file; null when there is no file.</summary>
        ProxyCredentials ReadCredentialsFromFile(string path);

        bool ValidateProxyObject(ProxyCredentials proxy);
    }
}

namespace Quanero.Sharable.Common.Concrete
{
    public class AppConfigManager(IConfiguration configuration) : IAppConfigManager
    {
        /// <summary>
        /// Returns null for a key that is not configured.
        /// </summary>
        public string GetValue(string key) => configuration[key];
    }

    /// <summary>
    /// The proxy settings: the setting Proxy:FilePath names a JSON file {"Url", "Username", "Password"}.
    /// </summary>
    public class CommonUtility(ILogger<CommonUtility> logger, IHttpClientFactory httpClientFactory, IAppConfigManager appConfigManager) : ICommonUtility
    {
        /// <summary>
        /// The colon is the configuration section separator, so this is FilePath inside a Proxy
        /// section.
        /// </summary>
        public string ProxyFilePath() => appConfigManager.GetValue("Proxy:FilePath");

        public ProxyCredentials ReadCredentialsFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                // System.Text.Json matches property names case-sensitively by default, so the keys
                // must be spelled Url, Username and Password; a file holding just null yields
                // null.
                return JsonSerializer.Deserialize<ProxyCredentials>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "CommonUtility :: the proxy file {Path} could not be read", path);
                return null;
            }
        }

        public bool ValidateProxyObject(ProxyCredentials proxy) =>
            proxy != null && Uri.TryCreate(proxy.Url, UriKind.Absolute, out _);
    }
}
