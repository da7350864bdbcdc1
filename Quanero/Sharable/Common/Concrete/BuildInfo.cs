/*
 * Describes the running program from its entry assembly, with fixed values for the application
 * name and build environment.
 */
using System.Reflection;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.Common.Concrete;

/// <summary>
/// Facts of the running program, read from its entry assembly.
/// </summary>
public class BuildInfo : IBuildInfo
{
    /// <summary>
    /// GetEntryAssembly can return null, for example when started from unmanaged code, hence the
    /// fallback.
    /// </summary>
    private readonly Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

    public string Version => entryAssembly.GetName().Version?.ToString() ?? "0.0.0.0";

    public string ApplicationName => "ObleZo";

    public string Name => entryAssembly.GetName().Name;

    public string InstallLocation => AppContext.BaseDirectory;

    public BUILD_ENVIRONMENT Environment => BUILD_ENVIRONMENT.PRODUCTION;
}
