/*
 * Lists the three modes the program can run in: updater, uninstaller and launch.
 */
namespace ObleZo.UninstallerUI.Enums
{
    public enum ApplicationMode
    {
        UPDATER,
        UNINSTALLER,
        LAUNCH
    }
}
