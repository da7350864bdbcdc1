/*
 * Declares how callers obtain the application's IConfiguration instance.
 */
using Microsoft.Extensions.Configuration;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

namespace ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

public interface IConfigurationHelper
{
    IConfiguration GetConfig();
}
