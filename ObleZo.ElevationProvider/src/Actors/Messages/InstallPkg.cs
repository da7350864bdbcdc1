/*
 * Parameterless message that asks for the package to be installed.
 */
namespace ObleZo.ElevationProvider.Actors.Messages;

public class InstallPkg
{
    public InstallPkg() { }
}
