/*
 * Reads the directory the app runs from and the entry assembly's version once, at construction,
 * and exposes both as read-only properties.
 */
using System.Reflection;

namespace ObleZo.UninstallerUI.GARRALORUtilities;

public class AppInfoFetcher : IAppInfoFetcher
{
    public string InstallLocation { get; private set; }
    public string Version { get; private set; }
    public AppInfoFetcher()
    {
        InstallLocation = InstallAppLocation();
        Version = AppVersion();
    }

    private string InstallAppLocation()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    private string AppVersion()
    {
        return Assembly.GetEntryAssembly().GetName().Version?.ToString() ?? "0.0.0.0";
    }
}
