using System.IO.Abstractions;
using Microsoft.Extensions.Configuration;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.ConfigHelper;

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
        /// Sources added later override earlier ones for the same key: embedded Common, embedded
        /// platform section, optional user config.json, admin analytics flags, then the log path,
        /// which always wins (Quanero's ConfigurationFactory does the work).
        /// </summary>
        public IConfiguration GetConfig()
        {
            return new ConfigurationFactory(this.pathHelper, this.systemInfo, this.buildInfo,
                                            new ConfigHelper(() => new ConfigurationBuilder()), new FileSystem())
                .GetConfig("ObleZo.UninstallerUI");
        }
    }
}
