/*
 * Exposes the ApplicationMode the program is running in, read-only to callers.
 */
using ObleZo.UninstallerUI.Enums;

namespace ObleZo.UninstallerUI.GARRALORUtilities.GARRALORContextProvider
{
    public interface IMFMContextProvider
    {
        ApplicationMode Mode { get; }
    }
}
