/*
 * Root of the download flow: it creates the manager child, passes Start on to it, and stops the
 * host when a TerminateApplicationMsg arrives. The child is restarted on any exception, within the
 * limits set in SupervisorStrategy.
 */
using Akka.Actor;
using Akka.Event;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ObleZo.Actor.Core.Messages;

namespace ObleZo.Updater.Actors.UpdateDownloader
{
    /// <summary>
    /// Root of the download flow; its child is the download manager, "DownloadControllerActor".
    /// </summary>
    public class Supervisor : ReceiveActor
    {
        private readonly ILoggingAdapter log = Context.GetLogger();
        private readonly IActorRef downloadManagerActor;
        private readonly IHostApplicationLifetime hostApplicationLifetime;

        public Supervisor(IServiceProvider sp)
        {
            hostApplicationLifetime = sp.GetRequiredService<IHostApplicationLifetime>();
            downloadManagerActor = Context.ActorOf(ObleZo.Updater.Mac.Actors.UpdateDownloader.Manager.GetProps(sp), "DownloadControllerActor");

            Receive<Start>(HandleStartMsg);
            Receive<TerminateApplicationMsg>(HandleTerminateApplicationMsg);
        }

        private void HandleStartMsg(Start e)
        {
            // Forward keeps the original sender, so the manager's replies go to whoever sent Start
            // rather than to this supervisor.
            downloadManagerActor.Forward(new Start());
        }

        private void HandleTerminateApplicationMsg(TerminateApplicationMsg e)
        {
            log.Info("DownloadUpdateManagerActor :: TerminateApplicationMsg :: Stopping application");
            // StopApplication starts the host's shutdown, which ends the hosted updater and not
            // only this actor tree.
            hostApplicationLifetime.StopApplication();
        }

        /// <summary>
        /// Any exception restarts only the failing child; more than 5 restarts within 30 seconds
        /// makes Akka stop that child instead.
        /// </summary>
        protected override SupervisorStrategy SupervisorStrategy()
        {
            return new OneForOneStrategy(
                maxNrOfRetries: 5, // Number of restart attempts
                withinTimeRange: TimeSpan.FromSeconds(30), // Time range for restarts
                localOnlyDecider: ex =>
                {
                    return Directive.Restart; // Restart the faulty child actor
                });
        }
    }
}
