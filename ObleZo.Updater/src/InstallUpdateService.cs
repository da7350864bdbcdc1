/*
 * Starts the update-installer actors under the generic host when no other instance is running. The
 * constructor prepares a separate actor system, configured for Serilog logging and dependency
 * injection from the host's service provider, and creates the single-instance manager and the
 * install supervisor. ExecuteAsync sends an instance check for the system scope and current mode,
 * waits up to five seconds for the answer, and either shuts down or tells the install supervisor
 * to Start. StopAsync terminates the actor system and waits for it to finish or for the stop
 * token.
 */
using Akka.Actor;
using Akka.Configuration;
using Akka.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ObleZo.Actor.Core;
using ObleZo.Actor.Core.Messages.SingleInstanceManager;
using ObleZo.Updater.Abstracts;
using ObleZo.Updater.Actors.UpdateInstaller;
using ObleZo.Utilities.Enums;
using Start = ObleZo.Actor.Core.Messages.Start;

namespace ObleZo.Updater
{
    public class InstallUpdateService : BackgroundService
    {
        #region Private Fields
        /// <summary>
        /// Timeout for the instance-check Ask; once it passes, the Ask throws and ExecuteAsync ends
        /// with that exception.
        /// </summary>
        private static readonly TimeSpan WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK = TimeSpan.FromSeconds(5);

        readonly ILogger<InstallUpdateService> logger;
        readonly IHostApplicationLifetime hostApplicationLifetime;
        readonly IActorRef updaterManagerActorRef;
        readonly IActorRef singleInstanceManager;
        readonly ActorSystem actorSystem;
        readonly IUpdaterContextProvider updaterContextProvider;
        #endregion Private Fields
        /// <summary>
        /// Wires in an external actor system and supervisor reference; the remaining fields are not
        /// assigned by this constructor.
        /// </summary>
        internal InstallUpdateService(ActorSystem actorSystem, IActorRef updaterManagerActorRef)
        {
            this.actorSystem = actorSystem;
            this.updaterManagerActorRef = updaterManagerActorRef;
        }

        public InstallUpdateService(IServiceProvider serviceProvider, ILogger<InstallUpdateService> log, IHostApplicationLifetime hostApplication)
        {
            logger = log;
            hostApplicationLifetime = hostApplication;

            updaterContextProvider = serviceProvider.GetRequiredService<IUpdaterContextProvider>();

            // Routes Akka logging to Serilog at INFO, logs the effective configuration at start,
            // and turns on debug logging for receives, lifecycle events, the event stream and
            // unhandled messages.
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
            DependencyResolverSetup serviceProviderSetup = DependencyResolverSetup
                .Create(serviceProvider);
            var actorSystemSetup = bootstrapSetup.And(serviceProviderSetup);

            logger.LogDebug("Launcher Service :: Starting actorsystem creation");

            // Every service creates its own actor system under the same name, so the actors here
            // are isolated from those of the other services.
            actorSystem = ActorSystem.Create("akka-system", actorSystemSetup);

            var singleInstanceSuperProps = SingleInstanceManager.Supervisor.GetProps(actorSystem);
            singleInstanceManager = actorSystem.ActorOf(singleInstanceSuperProps,
                "SingletonManagerActor");

            Props updaterInstallerSupervisorProps = DependencyResolver.For(actorSystem).Props<Supervisor>();
            updaterManagerActorRef = actorSystem.ActorOf(updaterInstallerSupervisorProps, "InstallSupervisorActor");
        }


        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Mode is sent as a byte next to the system scope; the answer decides whether this
            // instance proceeds.
            var requestMessage = new RequestInstanceCheck(InstanceScope.SYSTEM, (byte)updaterContextProvider.Mode);

            var singleInstanceCheckResponse = await singleInstanceManager.Ask<ResponseInstanceCheck>(requestMessage, WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK);
            if (singleInstanceCheckResponse.IsRunning)
            {
                logger.LogWarning("An Instance was already running");
                // Stops this service's actor system and the host when another instance is running.
                // The install supervisor never receives Start.
                await StopAsync(stoppingToken);
                hostApplicationLifetime.StopApplication();
                return;
            }
            updaterManagerActorRef.Tell(new Start());
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // The Terminate task is dropped; the wait is on WhenTerminated, so this returns after
            // shutdown completes or when the token is cancelled.
            _ = actorSystem.Terminate();
            await Task.WhenAny(actorSystem.WhenTerminated, Task.Delay(Timeout.Infinite, cancellationToken));
        }
    }
}
