/*
 * Declares how the program reads its settings: analytics options and the configured locale string.
 * AppConfigManager implements it and returns new default options or an empty locale when a setting
 * is missing.
 */
using System.Net.Http;
using Serilog;
using Quanero.Sharable.Common.DataModal.Configurations.Analytics;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

namespace ObleZo.UninstallerUI.GARRALORUtilities.Configuration
{
    public interface IAppConfigManager
    {
        AnalyticsConfigOptions GetAnalyticsConfigOptions();

        string GetLocaleConfig();
    }
}
