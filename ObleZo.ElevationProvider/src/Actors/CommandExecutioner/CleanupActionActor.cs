/*
 * Runs the uninstall cleanup on request. It removes every plugin through the plugin manager,
 * deletes the prerequisite files of the plugin hosted in ILST, asks the host to stop, and replies
 * to the sender with an UninstallationCleanupResponse. Any exception ends the sequence early and
 * becomes an error reply that carries the exception message.
 */
namespace ObleZo.ElevationProvider.Actors.CommandExecutioner;

using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Microsoft.Extensions.Hosting;
using ObleZo.ElevationProvider.Actors.Messages.Cleanup;
using ObleZo.Utilities.Constant;
using ObleZo.Utilities.Enums;
using Quanero.Plugin.Core;
using Quanero.Plugin.Core.Interface;

public class CleanupActionActor : ReceiveActor
{
    private readonly ILoggingAdapter log = Context.GetLogger();
    private readonly IPluginManager pluginManager;
    private readonly IHostApplicationLifetime applicationLifetime;

    public CleanupActionActor(IPluginManager pluginManager, IHostApplicationLifetime applicationLifetime)
    {
        this.applicationLifetime = applicationLifetime;
        this.pluginManager = pluginManager;
        Receive<UninstallationCleanupRequest>(this.HandleUninstallationCleanup);
    }

    /// <summary>
    /// The steps run in order and stop at the first exception, so a failure in CleanPlugins skips
    /// both the ILST cleanup and the shutdown request. Either way the sender gets exactly one
    /// reply.
    /// </summary>
    private void HandleUninstallationCleanup(UninstallationCleanupRequest e)
    {
        log.Info("Uninstallation cleanup started");

        try
        {
            this.pluginManager.CleanPlugins(plugin => true, true);
            this.CleanUpIllustratorPlugin();
            // StopApplication only requests host shutdown, so the success reply on the next line
            // is still sent from this handler.
            this.applicationLifetime.StopApplication();
            this.Sender.Tell(new UninstallationCleanupResponse(ErrorCodes.SUCCESS, string.Empty));
        }
        catch (Exception ex)
        {
            log.Error(ex, "Error occurred while performing unisntallation cleanup");
            this.Sender.Tell(new UninstallationCleanupResponse(ErrorCodes.UNCATEGORIZED_ERROR_CODE, ex.Message));
        }
    }

    /// <summary>
    /// Only the first plugin whose HostId equals the ILST name is handled, and nothing happens when
    /// none matches.
    /// </summary>
    private void CleanUpIllustratorPlugin()
    {
        Plugin? plugin = this.pluginManager.GetAllPlugins().FirstOrDefault(plugin =>
        {
            return plugin.HostId == PluginHostId.ILST.ToString();
        });

        if (plugin != null)
        {
            this.pluginManager.DeletePrerequisitesFiles(plugin);
        }
    }

    public static Props GetProps(ActorSystem actorSystem)
    {
        return DependencyResolver.For(actorSystem).Props<CleanupActionActor>();
    }
}
