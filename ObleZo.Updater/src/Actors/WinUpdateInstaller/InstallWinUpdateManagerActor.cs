/*
 * Creates the Windows install actor as its only child, passing it the build info and exit helper,
 * and relays Start to it with itself as the sender.
 */
using Akka.Actor;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Abstracts;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Updater.Actors.WinUpdateInstaller;

public class InstallWinUpdateManagerActor : ReceiveActor
{
    private IActorRef _installWinUpdateActor;

    public InstallWinUpdateManagerActor(IServiceProvider sp, IBuildInfo buildInfo,
        IEnvironmentExitHelper environmentExitHelper)
    {
        _installWinUpdateActor = Context.ActorOf(
            InstallWinUpdateActor.GetProps(sp, buildInfo, environmentExitHelper),
            nameof(InstallWinUpdateActor));
        // Start is the only message handled here.
        Receive<Start>(message =>
        {
            _installWinUpdateActor.Tell(new Start(), Self);
        });
    }

    /// <summary>
    /// Any exception in the child restarts that child alone; more than 5 restarts within 30 seconds
    /// makes Akka stop it.
    /// </summary>
    protected override SupervisorStrategy SupervisorStrategy()
    {
        return new OneForOneStrategy(
            maxNrOfRetries: 5, // Number of restart attempts
            withinTimeRange: TimeSpan.FromSeconds(30), // Time range for restarts
            localOnlyDecider: ex =>
            {
                // Define how to handle exceptions
                return Directive.Restart; // Restart the faulty child actor
            });
    }
}
