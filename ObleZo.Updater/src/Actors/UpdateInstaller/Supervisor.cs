/*
 * Root of the macOS install flow: it creates InstallUpdateActor as its only child, relays Start to
 * it, and stops the host when a TerminateApplicationMsg arrives. Any exception in the child leads
 * to a restart, and the child's PreRestart then replays its stashed Start.
 */
using Akka.Actor;
using Akka.Event;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Abstracts;

namespace ObleZo.Updater.Actors.UpdateInstaller
{
    public class Supervisor : ReceiveActor
    {
        private readonly ILoggingAdapter log = Context.GetLogger();
        private readonly IActorRef installUpdateActor;
        private readonly IActorPathHelper actorPathHelper;
        private readonly IHostApplicationLifetime hostApplicationLifetime;

        public Supervisor(IServiceProvider sp)
        {
            hostApplicationLifetime = sp.GetRequiredService<IHostApplicationLifetime>();
            actorPathHelper = sp.GetRequiredService<IActorPathHelper>();

            // Named after the class, so the child's actor path ends in InstallUpdateActor.
            installUpdateActor = Context.ActorOf(InstallUpdateActor.GetProps(sp), nameof(InstallUpdateActor));
            Receive<Start>(HandleStartMsg);
            Receive<TerminateApplicationMsg>(HandleTerminateApplicationMsg);
        }

        private void HandleStartMsg(Start e)
        {
            // Sent with Self as the sender, so replies come to this supervisor rather than to the
            // original caller.
            installUpdateActor.Tell(new Start(), Self);
        }

        private void HandleTerminateApplicationMsg(TerminateApplicationMsg e)
        {
            log.Info("InstallUpdateManagerActor :: TerminateApplicationMsg :: Stopping application");
            // StopApplication starts the host's shutdown, which ends the updater process.
            hostApplicationLifetime.StopApplication();
        }
		
        /// <summary>
        /// Restarts only the failing child, whatever the exception; more than 5 restarts within 30
        /// seconds makes Akka stop it.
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
}
