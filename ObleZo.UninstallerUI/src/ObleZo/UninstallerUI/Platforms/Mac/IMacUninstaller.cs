/*
 * Declares the macOS uninstall contract: removing the app and reporting where the application is
 * located.
 */
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using ObleZo.UninstallerUI.GARRALORUtilities.PathHelper;

namespace ObleZo.UninstallerUI.Platforms.Mac
{
    public interface IMacUninstaller
    {
        void UninstallApp();
        string GetApplicationLocation();
    }

}
