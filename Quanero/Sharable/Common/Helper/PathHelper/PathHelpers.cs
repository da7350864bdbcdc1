using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.Common.Helper.PathHelper.Mac
{
    /// <summary>
    /// The program's folders on macOS: logs under ~/Library/Logs, data and config under
    /// ~/Library/Application Support, the admin config under /Library/Application Support.
    /// </summary>
    public class PathHelper(IBuildInfo buildInfo) : IPathHelper
    {
        private static string UserLibraryPath =>
            Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library");

        public string LogPath => Path.Join(UserLibraryPath, "Logs", buildInfo.ApplicationName, buildInfo.Name, buildInfo.Name + ".log");

        public string ApplicationDataPath => Path.Join(UserLibraryPath, "Application Support", buildInfo.ApplicationName);

        public string ConfigPath => Path.Join(ApplicationDataPath, ".config");

        public string TempPath => Path.GetTempPath();

        public string AdminConfigPath => Path.Join("/Library", "Application Support", buildInfo.ApplicationName, ".config");
    }
}

namespace Quanero.Sharable.Common.Helper.PathHelper.Win
{
    /// <summary>
    /// The program's folders on Windows: data and logs under the local application data folder,
    /// the admin config under ProgramData.
    /// </summary>
    public class PathHelper(IBuildInfo buildInfo) : IPathHelper
    {
        public string LogPath => Path.Join(PathHelperWin.GetLogDataPath(buildInfo), "logs", buildInfo.Name, "log.log");

        public string ApplicationDataPath => PathHelperWin.GetUserDataPath(buildInfo);

        public string ConfigPath => Path.Join(ApplicationDataPath, ".config");

        public string TempPath => Path.GetTempPath();

        public string AdminConfigPath =>
            Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), buildInfo.ApplicationName, ".config");
    }
}

namespace Quanero.Sharable.Common.Helper
{
    public static class PathHelperWin
    {
        /// <summary>The settings key of the workspace; each environment keeps its own.</summary>
        public static string GetWorkSpaceKey(IBuildInfo buildInfo) => $"Workspace_{buildInfo.Environment}";

        public static string GetUserDataPath(IBuildInfo buildInfo) =>
            Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), buildInfo.ApplicationName);

        public static string GetLogDataPath(IBuildInfo buildInfo) => GetUserDataPath(buildInfo);
    }
}
