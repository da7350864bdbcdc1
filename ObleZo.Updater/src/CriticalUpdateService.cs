/*
 * Hosts the critical-update installer actors, but only when no other instance is found running.
 * The constructor builds a private actor system that logs through Serilog and resolves actor
 * dependencies from the host's service provider, then spawns a single-instance manager and the
 * critical-update supervisor. ExecuteAsync asks the instance manager, with a five-second limit,
 * whether an instance is already running for the system scope and current mode; if so it shuts
 * down, otherwise it tells the supervisor to Start. StopAsync terminates the actor system and
 * waits for it.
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
using ObleZo.Updater.Actors.CriticalUpdaterInstaller;
using ObleZo.Utilities.Enums;
using Start = ObleZo.Actor.Core.Messages.Start;

namespace ObleZo.Updater
{
    public class CriticalUpdateService : BackgroundService
    {
        #region Private Fields
        /// <summary>
        /// Upper bound for the single-instance Ask; if no ResponseInstanceCheck arrives within 5
        /// seconds the awaited Ask throws instead of returning.
        /// </summary>
        private static readonly TimeSpan WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK = TimeSpan.FromSeconds(5);

        readonly ILogger<CriticalUpdateService> logger;
        readonly IHostApplicationLifetime hostApplicationLifetime;
        readonly IActorRef criticalUpdateManagerActorRef;
        readonly IActorRef singleInstanceManager;
        readonly ActorSystem actorSystem;
        readonly IUpdaterContextProvider updaterContextProvider;
        #endregion Private Fields

        #region Constructors
        public CriticalUpdateService(IServiceProvider serviceProvider, ILogger<CriticalUpdateService> log, IHostApplicationLifetime hostApplication)
        {
            logger = log;
            hostApplicationLifetime = hostApplication;

            // GetRequiredService throws when IUpdaterContextProvider is not registered, so a
            // missing registration fails at construction rather than later in ExecuteAsync.
            updaterContextProvider = serviceProvider.GetRequiredService<IUpdaterContextProvider>();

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

            actorSystem = ActorSystem.Create("akka-system", actorSystemSetup);

            var singleInstanceSuperProps = SingleInstanceManager.Supervisor.GetProps(actorSystem);
            singleInstanceManager = actorSystem.ActorOf(singleInstanceSuperProps,
                "SingletonManagerActor");

            // DependencyResolver builds Props whose actor receives its constructor arguments from
            // the injected service provider.
            Props criticalUpdateSupervisorProps = DependencyResolver.For(actorSystem).Props<Actors.CriticalUpdaterInstaller.Supervisor>();
            criticalUpdateManagerActorRef = actorSystem.ActorOf(criticalUpdateSupervisorProps, "criticalUpdateSupervisorActor");
        }

        /// <summary>
        /// Accepts an existing actor system and supervisor instead of building them; only those two
        /// fields are assigned here.
        /// </summary>
        internal CriticalUpdateService(ActorSystem actorSystem, IActorRef criticalUpdateManagerActorRef)
        {
            this.actorSystem = actorSystem;
            this.criticalUpdateManagerActorRef = criticalUpdateManagerActorRef;
        }
        #endregion
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The request carries the system-wide scope and the updater mode converted to a byte.
            var requestMessage = new RequestInstanceCheck(InstanceScope.SYSTEM, (byte)updaterContextProvider.Mode);

            var singleInstanceCheckResponse = await singleInstanceManager.Ask<ResponseInstanceCheck>(requestMessage, WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK);
            if(singleInstanceCheckResponse.IsRunning)
            {
                logger.LogWarning("An Instance was already running");
                // When another instance holds the check, this service's actor system is terminated,
                // nothing is started and the host is stopped.
                await StopAsync(stoppingToken);
                hostApplicationLifetime.StopApplication();
                return;
            }

            // Tell does not wait for a reply, so ExecuteAsync completes here while the supervisor
            // carries on within the actor system.
            criticalUpdateManagerActorRef.Tell(new Start());
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Terminate's own task is discarded; WhenTerminated is awaited instead, and the wait
            // is bounded by the stop token.
            _ = actorSystem.Terminate();
            await Task.WhenAny(actorSystem.WhenTerminated, Task.Delay(Timeout.Infinite, cancellationToken));

        }
    }
}
