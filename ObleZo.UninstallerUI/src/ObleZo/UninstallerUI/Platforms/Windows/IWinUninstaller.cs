/*
 * Declares the Windows uninstall contract as one parameterless UninstallApp operation.
 */
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using ObleZo.UninstallerUI.GARRALORUtilities.PathHelper;

namespace ObleZo.UninstallerUI.Platforms.Windows
{
    public interface IWinUninstaller
    {
        void UninstallApp();
    }
}
