/*
 * Holds the macOS locations the elevation provider uses. Temp, application data and the two config
 * paths are built once in the constructor, while the log, updater plist and pkg paths come
 * straight from constants.
 */
namespace ObleZo.ElevationProvider.PathHelper;

using System.IO;
using ObleZo.ElevationProvider.Abstracts;
using ObleZo.Utilities;
using Quanero.Sharable.Common.Interface;

public class Mac : IElevationProviderPathHelper, Quanero.Sharable.Common.Interface.IPathHelper
{
    private readonly IBuildInfo _buildInfo;

    public string ConfigPath { get; }

    public string LogPath => Constants.MFEPLogPath;

    public string ApplicationDataPath { get; }

    public string TempPath { get; }

    public string UpdaterPreferencesPlistFilePath => Constants.UpdateCheckerPListPath;

    public string PkgPath => Constants.pkgpath;

    public string AdminConfigPath { get; }

    public Mac(IBuildInfo buildInfo)
    {
        _buildInfo = buildInfo;
        TempPath = Path.GetTempPath();
        // ApplicationDataPath is rooted at "/" rather than the user's home, and both config paths
        // below sit inside it.
        ApplicationDataPath = Path.Join("/", Utilities.Constant.Mac.LIBRARY, Utilities.Constant.Mac.APPLICATION_SUPPORT, _buildInfo.ApplicationName);
        ConfigPath = Path.Join(ApplicationDataPath, ".publicConfig");
        AdminConfigPath = Path.Join(ApplicationDataPath, ".config");
    }
}
