/*
 * Works out the updater's macOS locations once, in the constructor, and exposes them as read-only
 * properties. Logs and per-user config live under the user's ~/Library, the admin config under the
 * machine-wide /Library/Application Support, and temp comes from the system. The workspace is the
 * only path with a side effect: when no workspace is stored, a new one is made up and written to
 * the user settings, so later instances read the same value back.
 */
using System.IO;
using Quanero.Sharable.Common.Interface;
using ObleZo.Updater.Abstracts;
using Quanero.Sharable.SettingsManager;



namespace ObleZo.Updater.PathHelper;

public class Mac : IUpdaterPathHelper, ObleZo.Utilities.Abstract.IPathHelper, Quanero.Sharable.Common.Interface.IPathHelper
{
    private const string WorkspaceKey = "Workspace";
    private IBuildInfo _buildInfo;
    private IUpdaterContextProvider _applicationContext;
    private IUserSettingsManager _settingsManager;

    public string ConfigPath { get; }
    public string LogPath { get; }
    public string ApplicationDataPath { get; }
    public string TempPath { get; }
    public string AdminConfigPath { get; }
    
    public Mac(IBuildInfo buildInfo, IUpdaterContextProvider applicationContext, IUserSettingsManager settingsManager)
    {
        _buildInfo = buildInfo;
        _applicationContext = applicationContext;
        _settingsManager = settingsManager;
        
        // Each getter reads only the injected objects and not the other properties, so this order
        // does not change the values.
        TempPath = GetTempPath();
        LogPath = GetLogPath();
        ApplicationDataPath = GetApplicationDataPath();
        ConfigPath = GetConfigPath();
        AdminConfigPath = GetAdminConfigPath();
    }

    private string GetTempPath()
    {
        return Path.GetTempPath();
    }

    private string GetConfigPath()
    {
        return Path.Join(GetApplicationSupportPath(), _buildInfo.ApplicationName, ".config");
    }

    private string GetLogPath()
    {
        // The log file name depends on the mode. For example, mode INSTALLUPDATE gives "installupdate.log"
        // under ~/Library/Logs/<ApplicationName>/<Name>/.
        var mode = _applicationContext.Mode.ToString().ToLower();

        return Path.Join(GetUserLibraryPath(), "Logs", _buildInfo.ApplicationName, _buildInfo.Name, mode + ".log");
    }

    private string GetApplicationDataPath()
    {
        var workspace = _settingsManager.Get(WorkspaceKey);

        // Null and empty both count as unset. For example, ApplicationName "App" gives
        // ~/Library/Application Support/App/ObleZo_<new GUID>.
        if (string.IsNullOrEmpty(workspace))
        {
            workspace = Path.Join(GetApplicationSupportPath(), _buildInfo.ApplicationName, $"ObleZo_{Guid.NewGuid()}");
            _settingsManager.Set(new Dictionary<string, string>{{WorkspaceKey, workspace}});
        }

        return workspace;
    }
    
    private string GetApplicationSupportPath()
    {
        return Path.Combine(GetUserLibraryPath(), "Application Support");
    }

    private string GetUserLibraryPath()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Join(userProfile, "Library");
    }
    
    private string GetAdminConfigPath()
    {
        // This path is rooted at /Library, so it does not depend on the current user's profile.
        return Path.Join("/Library", "Application Support", _buildInfo.ApplicationName, ".config");
    }
}
