/*
 * Data shapes for a version listing: a container holding a list of applications, each with
 * version, download location, release note, critical-update flag, checksum and component list.
 */
namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper;

public class Application
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string DownloadUrl { get; set; }
    public string ReleaseNote { get; set; }
    public bool? IsCriticalUpdate { get; set; }
    public string Checksum { get; set; }
    public List<AppComponent> Components { get; set; }
}

public class AppServerVersionDetail
{
    public List<Application>? Applications { get; set; }
}
