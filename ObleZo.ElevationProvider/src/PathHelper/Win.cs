/*
 * Holds the Windows locations. Temp, application data, log and both config paths are computed once
 * in the constructor, while the plist and pkg properties are expression-bodied, so they throw
 * NotSupportedException on every read.
 */
namespace ObleZo.ElevationProvider.PathHelper;

using System;
using System.IO;
using ObleZo.ElevationProvider.Abstracts;
using Quanero.Sharable.Common.Interface;

public class Win : IElevationProviderPathHelper, Quanero.Sharable.Common.Interface.IPathHelper
{
    private readonly IBuildInfo _buildInfo;
    public string ConfigPath { get; } 

    public string LogPath { get; }

    public string ApplicationDataPath { get; }

    public string TempPath { get; }

    public string UpdaterPreferencesPlistFilePath => GetUpdaterPreferencesPlistFilePath();

    public string PkgPath => GetPkgPath();

    public string AdminConfigPath { get; }

    public Win(IBuildInfo buildInfo)
    {
        _buildInfo = buildInfo;
        // Each helper reads Environment and the build info directly rather than the properties, so
        // these assignments can run in any order.
        TempPath = GetTempPath();
        ApplicationDataPath = GetApplicationDataPath();
        LogPath = GetLogPath();
        ConfigPath = GetConfigPath();
        AdminConfigPath = GetAdminConfigPath();
    }

    private string GetUpdaterPreferencesPlistFilePath()
    {
        throw new NotSupportedException("Plist files do not exist on this platform");
    }

    private string GetPkgPath()
    {
        throw new NotSupportedException("Pkg Path not supported on this platform");
    }

    private string GetTempPath()
    {
        return Path.GetTempPath();
    }

    private string GetConfigPath()
    {
        return Path.Join(GetApplicationDataPath(), ".publicConfig");
    }

    /// <summary>
    /// Example: with ApplicationName App and Name Svc, the log goes to
    /// CommonApplicationData\App\Logs\Svc\log.log, which all users share, unlike the per-user
    /// config.
    /// </summary>
    private string GetLogPath()
    {
        return Path.Join(GetSystemApplicationDataPath(), "Logs", _buildInfo.Name, "log.log");
    }

    private string GetApplicationDataPath()
    {
        // ApplicationData is the current user's roaming folder, so ConfigPath differs for each
        // account.
        return Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _buildInfo.ApplicationName);
    }

    private string GetSystemApplicationDataPath()
    {
        return Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _buildInfo.ApplicationName);
    }

    private string GetAdminConfigPath()
    {
        // The admin config sits in the machine-wide folder, beside the Logs folder, while
        // ConfigPath stays per-user.
        string commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        return Path.Join(commonApplicationData, _buildInfo.ApplicationName, ".config");
    }
}
