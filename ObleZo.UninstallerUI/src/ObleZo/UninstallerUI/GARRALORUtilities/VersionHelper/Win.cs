/*
 * Supplies the installed version on Windows by returning whatever the injected app info fetcher
 * reports, with no fallback value.
 */
using Serilog;

namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper;

public class Win : Base
{
    private readonly IAppInfoFetcher appInfoFetcher;
    public Win(IAppInfoFetcher appInfoFetcher)
    {
        this.appInfoFetcher = appInfoFetcher;
    }
    public override string GetCurrentAppVersion()
    {
        return appInfoFetcher.Version;
    }
}
