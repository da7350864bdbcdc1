/*
 * Holds constant status texts shown during an update, and fixed macOS bundle paths for the main
 * app and the manager component.
 */
namespace ObleZo.UninstallerUI
{
    public static class UpdaterConstants
    {
        public const string UpdatingStateText = "Updating ObleZo.";
        public const string UpdateFailedStateText = "Update Taking Longer Than Expected Please Wait or Exit.";
        /// <summary>
        /// Absolute path of the main application bundle on macOS.
        /// </summary>
        public const string VallaniaMainAppPathMac = "/Applications/ObleZo/Application/ObleZo.app";
        /// <summary>
        /// Must match the last segment of GARRALORAppPathMac; change both together.
        /// </summary>
        public const string VallaniaFontManagerAppName = "ObleZo Manager.app";
        public const string GARRALORAppPathMac = "/Applications/ObleZo/.Components/Manager/ObleZo Manager.app";
    }
}
