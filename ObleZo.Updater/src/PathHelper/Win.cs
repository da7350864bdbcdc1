/*
 * Works out the updater's Windows locations once, in the constructor. The user data folder, the
 * log base folder and the workspace settings key all come from PathHelperWin, which derives them
 * from the build info. As on Mac, an unset workspace gets a fresh ObleZo_<GUID> folder, and that
 * folder is saved through the user settings manager so later runs read it back.
 */
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.SettingsManager;
using ObleZo.Updater.Abstracts;
using Quanero.Sharable.Common.Helper;

namespace ObleZo.Updater.PathHelper;

public class Win : IUpdaterPathHelper, ObleZo.Utilities.Abstract.IPathHelper, Quanero.Sharable.Common.Interface.IPathHelper
{
    private IBuildInfo _buildInfo;
    private IUpdaterContextProvider _applicationContext;
    private IUserSettingsManager _settingsManager;

    public string ConfigPath { get; }
    public string LogPath { get; }
    public string ApplicationDataPath { get; }
    public string TempPath { get; }
    public string AdminConfigPath { get; }

    public Win(IBuildInfo buildInfo, IUpdaterContextProvider applicationContext, IUserSettingsManager settingsManager)
    {
        _buildInfo = buildInfo;
        _applicationContext = applicationContext;
        _settingsManager = settingsManager;
        TempPath = GetTempPath();
        ApplicationDataPath = GetApplicationDataPath();
        ConfigPath = GetConfigPath();
        LogPath = GetLogPath();
        AdminConfigPath = GetAdminConfigPath();
    }

    private string GetTempPath()
    {
        return Path.GetTempPath();
    }

    private string GetConfigPath()
    {
        return Path.Join(GetUserDataPath(), ".config");
    }

    private string GetApplicationDataPath()
    {
        // The settings key is computed from the build info rather than being a constant string.
        var key = PathHelperWin.GetWorkSpaceKey(_buildInfo);
        var workspace = _settingsManager.Get(key);

        if (string.IsNullOrEmpty(workspace))
        {
            // Unlike Mac, the new folder sits directly under the user data path, with no
            // application-name level in between.
            workspace = Path.Join(GetUserDataPath(), $"ObleZo_{Guid.NewGuid()}");
            _settingsManager.Set(new Dictionary<string, string>{{key, workspace}});
        }
        
        return workspace;
    }
        
    private string GetUserDataPath()
    {
        return PathHelperWin.GetUserDataPath(_buildInfo);
    }
        
    private string GetLogPath()
    {
        var mode = _applicationContext.Mode.ToString().ToLower();

        // With mode CHECKUPDATE, the log file is <log data path>/logs/<Name>/checkupdate.log.
        return Path.Join(PathHelperWin.GetLogDataPath(_buildInfo), "logs", _buildInfo.Name, mode + ".log");
    }
        
    private string GetAdminConfigPath()
    {
        var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        // CommonApplicationData is the machine-wide data folder (usually C:\ProgramData), so this
        // path is shared by all users.
        return Path.Join(programData, _buildInfo.ApplicationName, ".config");
    }
}
