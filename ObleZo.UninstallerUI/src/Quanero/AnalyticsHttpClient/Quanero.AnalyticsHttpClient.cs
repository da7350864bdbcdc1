/*
 * Posts JSON analytics events to two separate endpoints, Heap and Adobe. The constructor takes two
 * named clients from IHttpClientFactory and reads the analytics options once. Each send method
 * checks its provider's IsEnabled flag, wraps the given string as UTF-8 application/json and posts
 * it to that client's BaseAddress. Every outcome is reported as a bool, and no exception reaches
 * the caller.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ObleZo.UninstallerUI.GARRALORUtilities.AnalyticsHelper;
using Quanero.Sharable.Common.DataModal.Configurations.Analytics;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

namespace Quanero.AnalyticsHttpClient
{
    public class AnalyticsClient : IAnalyticsClient
    {
        private readonly HttpClient heapAnalyticsHttpClient;
        private readonly HttpClient adobeAnalyticsHttpClient;
        private readonly AnalyticsConfigOptions analyticsConfigOptions;
        private readonly ILogger<AnalyticsClient> logger;

        public AnalyticsClient(
            IHttpClientFactory httpClientFactory,
            IAppConfigManager appConfigManager,
            ILogger<AnalyticsClient> logger)
        {
            // These names must match the names under which the clients were registered. For an
            // unregistered name the factory returns a default client with no BaseAddress.
            heapAnalyticsHttpClient = httpClientFactory.CreateClient("HEAP_ANALYTIC_CLIENT");
            adobeAnalyticsHttpClient = httpClientFactory.CreateClient("ADOBE_ANALYTIC_CLIENT");
            // The options are fetched only here, so the enabled checks use whatever object was
            // returned at construction.
            analyticsConfigOptions = appConfigManager.GetAnalyticsConfigOptions();
            this.logger = logger;
        }

        public async Task<bool> SendEventAsync(string content)
        {
            if (!analyticsConfigOptions.Heap.IsEnabled)
            {
                logger.LogInformation("Heap analytics is disabled");
                // A disabled provider returns true, so callers cannot tell a skipped send from a
                // successful one.
                return true;
            }

            logger.LogInformation("Sending event to Heap");
            var data = new StringContent(content, Encoding.UTF8, "application/json");
            try
            {
                // The post goes to BaseAddress itself with no relative path, so BaseAddress must
                // be the full endpoint URI.
                var response = await heapAnalyticsHttpClient.PostAsync(heapAnalyticsHttpClient.BaseAddress, data);
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // Any failure becomes false, including network errors, timeouts and a missing
                // address. The exception is not logged.
                return false;
            }
        }

        public async Task<bool> SendAdobeEventAsync(string content)
        {
            if (!analyticsConfigOptions.Adobe.IsEnabled)
            {
                logger.LogInformation("Adobe analytics is disabled");
                // As with Heap, a disabled provider is reported as success.
                return true;
            }

            logger.LogInformation("Sending event to Adobe");
            var data = new StringContent(content, Encoding.UTF8, "application/json");
            try
            {
                // As with Heap, BaseAddress must be the complete Adobe endpoint.
                var response = await adobeAnalyticsHttpClient.PostAsync(adobeAnalyticsHttpClient.BaseAddress, data);
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
