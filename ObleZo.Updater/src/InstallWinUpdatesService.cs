/*
 * Runs the InstallWinUpdateManagerActor under the generic host, with no single-instance check. The
 * constructor builds its own actor system with Serilog logging and service-provider-backed
 * dependency injection, then creates the manager actor. ExecuteAsync tells the manager to Start
 * and returns at once, and StopAsync terminates the actor system.
 */
using Akka.Actor;
using Akka.Configuration;
using Akka.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ObleZo.Updater.Actors.WinUpdateInstaller;
using Start = ObleZo.Actor.Core.Messages.Start;

namespace ObleZo.Updater;

public class InstallWinUpdatesService : BackgroundService
{
    readonly ILogger<InstallUpdateService> _logger;
    readonly IHostApplicationLifetime _hostApplicationLifetime;
    readonly IActorRef _winupdaterManagerActorRef;
    readonly ActorSystem actorSystem;

    public InstallWinUpdatesService(IServiceProvider serviceProvider, ILogger<InstallUpdateService> logger,
        IHostApplicationLifetime hostApplicationLifetime)
    {
        _logger = logger;
        _hostApplicationLifetime = hostApplicationLifetime;

        BootstrapSetup bootstrapSetup = BootstrapSetup.Create().
            WithConfig(ConfigurationFactory.ParseString("""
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

        _logger.LogDebug("Launcher Service :: Starting actorsystem creation");

        actorSystem = ActorSystem.Create("akka-system", actorSystemSetup);

        // The manager actor is created with its constructor dependencies resolved from the
        // injected service provider.
        Props updaterManagerProps = DependencyResolver.For(actorSystem).Props<InstallWinUpdateManagerActor>();
        _winupdaterManagerActorRef = actorSystem.ActorOf(updaterManagerProps, "winUpdaterManagerActor");
    }

    /// <summary>
    /// Not async: Start is sent with Tell and a completed task is returned immediately, so the
    /// manager's work continues within the actor system after this returns.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _winupdaterManagerActorRef.Tell(new Start());
        return Task.CompletedTask;
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Shutdown is awaited through WhenTerminated rather than the discarded Terminate task, and
        // the wait ends early if the stop token is cancelled.
        _ = actorSystem.Terminate();
        await Task.WhenAny(actorSystem.WhenTerminated, Task.Delay(Timeout.Infinite, cancellationToken));
    }
}
