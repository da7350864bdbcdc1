/*
 * Exposes only the install location, unlike the same-named interface in GARRALORUtilities, which
 * also has Version.
 */
namespace ObleZo.UninstallerUI.Utilities;

public interface IAppInfoFetcher
{
    string InstallLocation { get; }
}
