using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Quanero.Sharable.Common.DataModal.Configurations.Public;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.UninstallerUI.GARRALORUtilities.Configuration
{
    public class ConfigurationHelper : IConfigurationHelper
    {
        private readonly IBuildInfo buildInfo;
        private readonly IPathHelper pathHelper;
        private readonly ISystemInfo systemInfo;

        public ConfigurationHelper(IBuildInfo buildInfo, IPathHelper pathHelper, ISystemInfo systemInfo)
        {
            this.buildInfo = buildInfo;
            this.pathHelper = pathHelper;
            this.systemInfo = systemInfo;
        }

        /// <summary>
        /// Builds a new configuration on each call, so the files are read again every time.
        /// </summary>
        public IConfiguration GetConfig()
        {
            var configBuilder = new ConfigurationBuilder();

            return this.LoadConfigInOrder(configBuilder).Build();
        }

        /// <summary>
        /// Sources added later override earlier ones for the same key: embedded Common, embedded
        /// platform section, optional user config.json, admin analytics flags, then the log path,
        /// which always wins.
        /// </summary>
        private IConfigurationBuilder LoadConfigInOrder(IConfigurationBuilder configBuilder)
        {
            IConfiguration embeddedConfig = this.GetEmbeddedConfig();

            string configPath = Path.Combine(this.pathHelper.ConfigPath, "config.json");

            this.LoadConfigurationBasedOnPlatform(configBuilder, embeddedConfig);

            return configBuilder
                .AddJsonFile(configPath, true)
                .AddInMemoryCollection(this.GetAdminConfigDict())
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    { "Logger:Path", this.pathHelper.LogPath }
                });
        }

        private IConfiguration GetEmbeddedConfig()
        {
            var embeddedJsonConfigBuilder = new ConfigurationBuilder();

            this.LoadEmbeddedJsonConfig(
                embeddedJsonConfigBuilder,
                Assembly.GetExecutingAssembly(),
                "ObleZo.UninstallerUI.EmbeddedConfiguration.json");

            // Loaded after the base resource so environment values override it; a missing resource
            // is skipped.
            this.LoadEmbeddedJsonConfig(
                embeddedJsonConfigBuilder,
                Assembly.GetExecutingAssembly(),
                "ObleZo.UninstallerUI.EmbeddedConfiguration." + this.buildInfo.Environment.ToString().ToLower() + ".json");

            return embeddedJsonConfigBuilder.Build();
        }

        private IDictionary<string, string> GetAdminConfigDict()
        {
            try
            {
                string adminConfigPath = Path.Combine(this.pathHelper.AdminConfigPath, "config.json");

                var adminConfigBuilder = new ConfigurationBuilder()
                    .AddJsonFile(adminConfigPath, true);

                IConfiguration adminConfig = adminConfigBuilder.Build();
                var adminConfigObj = adminConfig.Get<AdminConfig>();

                // Each missing level counts as enabled; a false at RemoteTracking.All or
                // Analytics.All turns off both Heap and Adobe, e.g. All=false gives "False" for
                // each.
                bool allowRemoteConn = adminConfigObj?.RemoteTracking?.All ?? true;
                bool isAnalyticsEnabled = allowRemoteConn && (adminConfigObj?.RemoteTracking?.Analytics?.All
                                                        ?? true);
                bool isHeapEnabled = isAnalyticsEnabled && (adminConfigObj?.RemoteTracking?.Analytics?.Heap ?? true);
                bool isAdobeEnabled = isAnalyticsEnabled && (adminConfigObj?.RemoteTracking?.Analytics?.Adobe ?? true);

                return new Dictionary<string, string>
                {
                    { "Analytics:Heap:IsEnabled", isHeapEnabled.ToString() },
                    { "Analytics:Adobe:IsEnabled", isAdobeEnabled.ToString() },
                };
            }
            catch (System.Exception e)
            {
                // On failure no analytics keys are added, so they fall back to the embedded and
                // user values.
                System.Console.WriteLine($"Error while getting admin config dict: {e.Message}");
                return new Dictionary<string, string>();
            }
        }

        private IConfigurationBuilder LoadConfigurationBasedOnPlatform(IConfigurationBuilder builder,
                                                                       IConfiguration config)
        {
            builder = builder.AddConfiguration(config.GetSection("Common"));

            switch (this.systemInfo.Platform)
            {
                case PLATFORM.MAC:
                    // Added after Common, so the platform section wins where both define a key;
                    // other platforms get Common only.
                    builder = builder.AddConfiguration(config.GetSection("Mac"));
                    break;

                case PLATFORM.WIN:
                    builder = builder.AddConfiguration(config.GetSection("Win"));
                    break;
            }

            return builder;
        }

        private void LoadEmbeddedJsonConfig(IConfigurationBuilder builder, Assembly assembly, string resourceName)
        {
            using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return;
                }

                using (StreamReader streamReader = new StreamReader(stream))
                {
                    string json = streamReader.ReadToEnd();
                    // The JSON is copied into a fresh stream because the resource stream is
                    // disposed before Build reads it.
                    builder.AddJsonStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)));
                }
            }
        }
    }
}
