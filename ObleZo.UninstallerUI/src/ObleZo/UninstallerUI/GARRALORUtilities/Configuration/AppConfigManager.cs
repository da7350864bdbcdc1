using Microsoft.Extensions.Configuration;
using Quanero.Sharable.Common.DataModal.Configurations.Analytics;

namespace ObleZo.UninstallerUI.GARRALORUtilities.Configuration
{
    /// <summary>
    /// Reads the program's settings from the built configuration.
    /// </summary>
    public class AppConfigManager : IAppConfigManager
    {
        private readonly IConfiguration configuration;

        public AppConfigManager(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public AnalyticsConfigOptions GetAnalyticsConfigOptions()
        {
            return configuration.GetSection("Analytics").Get<AnalyticsConfigOptions>() ?? new AnalyticsConfigOptions();
        }

        /// <summary>
        /// "" when no locale is configured, so the caller falls back to the system language.
        /// </summary>
        public string GetLocaleConfig()
        {
            return configuration["Locale"] ?? string.Empty;
        }
    }
}
