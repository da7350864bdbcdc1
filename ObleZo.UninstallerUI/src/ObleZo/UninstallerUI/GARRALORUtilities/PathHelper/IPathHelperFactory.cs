/*
 * Declares a factory whose Create method returns an IPathHelper instance.
 */
using Quanero.Sharable.Common.Interface;
using ObleZo.UninstallerUI.GARRALORUtilities;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

namespace ObleZo.UninstallerUI.GARRALORUtilities.PathHelper;

public interface IPathHelperFactory
{
    IPathHelper Create();
}
