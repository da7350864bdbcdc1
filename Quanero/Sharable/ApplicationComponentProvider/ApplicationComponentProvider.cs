/*
 * Resolves where each helper program of the install lives and what its process is called. The
 * factory fixes three things per platform: the base folder, the executable suffix and which
 * components start as Mac application bundles. On Mac these are the fixed components folder, no
 * suffix and the bundle table; on Windows they are the build's install location, ".exe" and no
 * bundles. GetComponentInfo then joins these with the component's folder and name from a shared
 * table.
 */
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.ApplicationComponentProvider;

public enum ApplicationComponent
{
    UPDATE_INSTALLER,
    HEALTH_LISTENER,
    MONITOR_SERVICE,
    ELEVATION_CLIENT
}

public class ComponentInfo
{
    public string Path { get; init; }

    public string ProcessName { get; init; }
}

public interface IApplicationComponentProvider
{
    ComponentInfo GetComponentInfo(ApplicationComponent component);
}

public class ApplicationComponentProviderFactory(IBuildInfo buildInfo, IPListHelper pListHelper)
{
    /// <summary>
    /// Any platform value other than MAC or WIN throws PlatformNotSupportedException.
    /// </summary>
    public IApplicationComponentProvider Create(PLATFORM platform) => platform switch
    {
        PLATFORM.MAC => new ApplicationComponentProvider(MacComponentsPath, string.Empty, MacBundles),
        PLATFORM.WIN => new ApplicationComponentProvider(buildInfo.InstallLocation, ".exe", null),
        _ => throw new PlatformNotSupportedException()
    };

    /// <summary>The product's helper programs sit under this folder of the Mac install.</summary>
    public const string MacComponentsPath = "/Applications/ObleZo/.Components";

    /// <summary>Components that are application bundles on Mac: started through the bundle.</summary>
    private static readonly Dictionary<ApplicationComponent, string> MacBundles = new()
    {
        { ApplicationComponent.UPDATE_INSTALLER, "Manager/ObleZo Manager.app" }
    };
}

/// <summary>
/// Where each component of the install lives and the name its process runs under.
/// </summary>
public class ApplicationComponentProvider(string installPath, string executableSuffix, Dictionary<ApplicationComponent, string> bundles)
    : IApplicationComponentProvider
{
    /// <summary>
    /// The table holds each component's folder under the install path and its executable name,
    /// which is also its process name.
    /// </summary>
    private static readonly Dictionary<ApplicationComponent, (string folder, string name)> Components = new()
    {
        { ApplicationComponent.UPDATE_INSTALLER, ("Manager", "ObleZo Manager") },
        { ApplicationComponent.HEALTH_LISTENER, ("Services/HealthListener", "ObleZoHealthListener") },
        { ApplicationComponent.MONITOR_SERVICE, ("Services/MonitorService", "ObleZoMonitorService") },
        { ApplicationComponent.ELEVATION_CLIENT, ("Services/ElevationClient", "ObleZoElevationClient") },
    };

    public ComponentInfo GetComponentInfo(ApplicationComponent component)
    {
        // A component missing from the table throws KeyNotFoundException.
        var (folder, name) = Components[component];
        var path = bundles != null && bundles.TryGetValue(component, out var bundle)
            ? Path.Join(installPath, bundle)
            : Path.Join(installPath, folder, name + executableSuffix);
        // ProcessName is the bare name, without ".exe" or a bundle path, on both platforms.
        return new ComponentInfo { Path = path, ProcessName = name };
    }
}
