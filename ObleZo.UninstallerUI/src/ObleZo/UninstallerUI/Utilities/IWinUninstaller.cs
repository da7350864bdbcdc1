/*
 * Declares a parameterless Windows uninstall operation, separate from the Platforms.Windows
 * interface of the same name.
 */
using Quanero.Sharable.Common.Enums;

namespace ObleZo.UninstallerUI.Utilities;

public interface IWinUninstaller
{
    void UninstallApp();
}
