/*
 * Parameterless message that asks the command executioner to run uninstall cleanup.
 */
namespace ObleZo.ElevationProvider.Actors.Messages.Cleanup;

public class UninstallationCleanupRequest
{
    public UninstallationCleanupRequest() { }
}
