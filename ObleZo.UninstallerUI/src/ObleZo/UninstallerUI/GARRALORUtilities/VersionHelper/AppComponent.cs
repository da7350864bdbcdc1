/*
 * Plain data holder for one named component with its version and download location, listed under
 * an Application.
 */
namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper;

public class AppComponent
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string DownloadUrl { get; set; }
}
