/*
 * Runs the update-downloader actors under the generic host, guarded against a second running
 * instance. Construction creates a dedicated actor system with Serilog logging and
 * service-provider-backed dependency injection, plus two top-level actors: a single-instance
 * manager and the download supervisor. ExecuteAsync first awaits the instance check, limited to
 * five seconds, and only on a negative answer sends Start to the download supervisor. A positive
 * answer terminates the actor system and stops the host. StopAsync ends the actor system.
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
using ObleZo.Updater.Actors.UpdateDownloader;
using ObleZo.Utilities.Enums;
using Start = ObleZo.Actor.Core.Messages.Start;

namespace ObleZo.Updater
{
    public class DownloadUpdateService : BackgroundService
    {
        /// <summary>
        /// A check that takes longer than 5 seconds makes the Ask throw, so the exception leaves
        /// ExecuteAsync and Start is never sent.
        /// </summary>
        private static readonly TimeSpan WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK = TimeSpan.FromSeconds(5);

        readonly ILogger<DownloadUpdateService> logger;
        readonly IHostApplicationLifetime hostApplicationLifetime;
        readonly ActorSystem actorSystem;
        readonly IActorRef downloadSupervisorActor;
        readonly IActorRef singleInstanceManager;
        readonly IUpdaterContextProvider updaterContextProvider;

        /// <summary>
        /// Takes a prebuilt actor system and download supervisor; no other field is initialised
        /// here.
        /// </summary>
        internal DownloadUpdateService(ActorSystem actorSystem, IActorRef downloadSupervisorActor)
        {
            this.actorSystem = actorSystem;
            this.downloadSupervisorActor = downloadSupervisorActor;
        }

        public DownloadUpdateService(IServiceProvider serviceProvider, ILogger<DownloadUpdateService> log, IHostApplicationLifetime hostApplication)
        {
            logger = log;
            hostApplicationLifetime = hostApplication;

            // GetRequiredService throws if IUpdaterContextProvider is not registered, so the
            // service fails during construction.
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

            // Top-level actor names must be unique only within one actor system; each service
            // builds its own system, so the shared name SingletonManagerActor does not clash
            // across services.
            var singleInstanceSuperProps = SingleInstanceManager.Supervisor.GetProps(actorSystem);
            singleInstanceManager = actorSystem.ActorOf(singleInstanceSuperProps,
                "SingletonManagerActor");

            // The supervisor is created with its constructor dependencies resolved through the
            // service provider.
            Props downloadUpdaterSupervisorProps = DependencyResolver.For(actorSystem).Props<Supervisor>();
            downloadSupervisorActor = actorSystem.ActorOf(downloadUpdaterSupervisorProps, "DownloadSupervisorActor");
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var requestMessage = new RequestInstanceCheck(InstanceScope.SYSTEM, (byte)updaterContextProvider.Mode);

            var singleInstanceCheckResponse = await singleInstanceManager.Ask<ResponseInstanceCheck>(requestMessage, WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK);
            if (singleInstanceCheckResponse.IsRunning)
            {
                logger.LogWarning("An Instance was already running");
                // A second instance shuts down its own actor system, then stops the host.
                await StopAsync(stoppingToken);
                hostApplicationLifetime.StopApplication();
                return;
            }

            // Fire-and-forget: ExecuteAsync returns once Start is queued, and downloading proceeds
            // inside the actors.
            downloadSupervisorActor.Tell(new Start());
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            _ = actorSystem.Terminate();
            await Task.WhenAny(actorSystem.WhenTerminated, Task.Delay(Timeout.Infinite, cancellationToken));

        }
    }
}
