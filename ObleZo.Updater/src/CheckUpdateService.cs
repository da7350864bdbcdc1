/*
 * Runs the update-check actors inside the .NET generic host. The public constructor builds a
 * dedicated actor system that logs through Serilog and resolves services from the host's provider,
 * then spawns the supervisor under a fixed name. ExecuteAsync first waits for the supervisor to
 * answer a Start request, then tells it to begin the check manager. StopAsync terminates the actor
 * system.
 */
using Akka.Actor;
using Akka.Configuration;
using Akka.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Actors.UpdateChecker;

namespace ObleZo.Updater
{
    public class CheckUpdateService : BackgroundService
    {
        private readonly IActorRef updaterManagerActorRef = null!;

        private ActorSystem actorSystem = null!;

        private readonly ILogger<CheckUpdateService> logger = null!;

        /// <summary>
        /// Uses an actor system and supervisor reference supplied by the caller instead of building
        /// them; the logger field stays null.
        /// </summary>
        internal CheckUpdateService(ActorSystem actorSystem, IActorRef updaterManagerActorRef)
        {
            this.actorSystem = actorSystem;
            this.updaterManagerActorRef = updaterManagerActorRef;
        }

        public CheckUpdateService(IServiceProvider serviceProvider, ILogger<CheckUpdateService> logger)
        {
            this.logger = logger;

            // Akka logging goes to Serilog at INFO, the loaded configuration is logged at startup,
            // and debug logging of received, auto-received, lifecycle, event-stream and unhandled
            // messages is switched on.
            BootstrapSetup bootstrapSetup = BootstrapSetup.Create()
                .WithConfig(ConfigurationFactory.ParseString("""
            akka{
                loggers = ["Akka.Logger.Serilog.SerilogLogger, Akka.Logger.Serilog"]
                stdout-loglevel = INFO
                loglevel = INFO
                log-config-on-start = on
                actor {
                    debug {
                        receive = on
                        autoreceive = on
                        lifecycle = on
                        event-stream = on
                        unhandled = on
                    }
                }
            }
        """));
            // Combining the bootstrap with a dependency resolver setup lets actors in this system
            // obtain services from the same IServiceProvider the host injected.
            DependencyResolverSetup serviceProviderSetup = DependencyResolverSetup
                .Create(serviceProvider);
            var actorSystemSetup = bootstrapSetup.And(serviceProviderSetup);

            actorSystem = ActorSystem.Create("akka-system", actorSystemSetup);

            Props updateCheckerSupervisorProps = Supervisor.GetProps(serviceProvider);
            updaterManagerActorRef = actorSystem.ActorOf(updateCheckerSupervisorProps, "UpdateCheckerManagerActor");
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // StartCheckUpdateManagerMsg is sent only after the supervisor has replied to Start;
            // the bool reply itself is not inspected, and if the Ask throws, the manager message
            // is never sent.
            await updaterManagerActorRef.Ask<bool>(new Supervisor.Start());
            updaterManagerActorRef.Tell(new StartCheckUpdateManagerMsg());
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            _ = actorSystem.Terminate();
            // WhenAny returns once termination completes or the host cancels the stop, so a
            // cancelled token stops the wait without an exception.
            await Task.WhenAny(actorSystem.WhenTerminated, Task.Delay(Timeout.Infinite, cancellationToken));
        }
    }
}
