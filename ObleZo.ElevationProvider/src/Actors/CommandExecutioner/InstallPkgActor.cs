/*
 * Installs the package at the path helper's PkgPath by running the system installer onto the root
 * volume, then asks the host to stop. No reply is sent to the sender, so a caller learns nothing
 * about the outcome from this actor.
 */
namespace ObleZo.ElevationProvider.Actors.CommandExecutioner;

using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Microsoft.Extensions.Hosting;
using ObleZo.ElevationProvider.Actors.Messages;
using ObleZo.ElevationProvider.Abstracts;
using Quanero.Sharable.Common.Interface;

public class InstallPkgActor : ReceiveActor
{
    private readonly ILoggingAdapter log = Context.GetLogger();
    private readonly IElevationProviderPathHelper pathHelper;
    private readonly IQuaneroProcessHelper processHelper;
    private readonly IHostApplicationLifetime applicationLifetime;

    public InstallPkgActor(IQuaneroProcessHelper processHelper,
        IElevationProviderPathHelper pathHelper, IHostApplicationLifetime applicationLifetime)
    {
        this.applicationLifetime = applicationLifetime;
        this.processHelper = processHelper;
        this.pathHelper = pathHelper;
        Receive<InstallPkg>(this.HandleInstallPkg);
    }

    private void HandleInstallPkg(InstallPkg e)
    {
        log.Info("Installing Pkg");
        try
        {
            // This runs installer -pkg <PkgPath> -target /. If RunProcess throws, StopApplication
            // is skipped, the service keeps running and the error is only logged.
            this.processHelper.RunProcess("installer", new List<string> { "-pkg", this.pathHelper.PkgPath, "-target", "/" });
            this.applicationLifetime.StopApplication();
        }
        catch (Exception ex)
        {
            log.Error(ex, "Error occurred while installing pkg");
        }
    }

    public static Props GetProps(ActorSystem actorSystem)
    {
        return DependencyResolver.For(actorSystem).Props<InstallPkgActor>();
    }
}
