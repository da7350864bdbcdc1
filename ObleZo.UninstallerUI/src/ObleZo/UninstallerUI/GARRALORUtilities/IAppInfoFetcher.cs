/*
 * Exposes the application's install location and version as read-only strings.
 */
namespace ObleZo.UninstallerUI.GARRALORUtilities;

public interface IAppInfoFetcher
{
    string InstallLocation { get; }
    string Version { get; }
}
