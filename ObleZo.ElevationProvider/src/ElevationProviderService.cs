using Akka.Actor;
using Akka.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ObleZo.ElevationProvider.Actors;
using ObleZo.ElevationProvider.Actors.Messages;
using ObleZo.Utilities.Abstract;
using Quanero.GrpcServer.Interface;

namespace ObleZo.ElevationProvider;

/// <summary>
/// Runs the actor system over the host's services: starts InitActor, which starts the gRPC server;
/// on stop, stops the server and the actor system.
/// </summary>
public class ElevationProviderService : IHostedService
{
    private static readonly TimeSpan WAIT_TIME_FOR_INIT = TimeSpan.FromSeconds(30);

    private readonly ActorSystem actorSystem;
    private readonly IGrpcServer grpcServer;

    public ElevationProviderService(IServiceProvider serviceProvider, IGrpcServer grpcServer, IAccessTokenManager accessTokenManager)
    {
        this.grpcServer = grpcServer;
        // The gRPC services are built by the server's own container, which must hold this same token manager.
        grpcServer.AddSingletonDependency(accessTokenManager);
        var setup = BootstrapSetup.Create().And(DependencyResolverSetup.Create(serviceProvider));
        actorSystem = ActorSystem.Create("MFEP", setup);
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var initActor = actorSystem.ActorOf(InitActor.GetProps(actorSystem), "InitActor");
        await initActor.Ask<bool>(new Init(), WAIT_TIME_FOR_INIT, cancellationToken);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await grpcServer.Stop();
        await actorSystem.Terminate();
    }
}
