/*
 * Boots the service. The constructor creates the gRPC server supervisor and the command execution
 * supervisor as children and registers both as critical actors. The Init handler then kills
 * running copies of the elevation client process, hands the command executioner reference to the
 * gRPC server as a singleton dependency, and tells the gRPC supervisor to start the server. The
 * sender of Init always gets true back, even when startup failed and a stop was requested.
 */
namespace ObleZo.ElevationProvider.Actors;

using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Microsoft.Extensions.Hosting;
using ObleZo.ElevationProvider.Actors.Messages;
using ObleZo.ElevationProvider.GrpcServices.Dependencies;
using Quanero.Grpc.Actor;
using Quanero.GrpcServer.Interface;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.WrapperInterfaces;
using GrpcServerMessage = Quanero.Grpc.Actor.Messages.StartServer;

public class InitActor : QuaneroSupervisorInitActor
{
    private readonly IActorRef grpcServerActor;
    private readonly IActorRef commandExecutionerActor;
    private readonly IGrpcServer grpcServer;
    private readonly IQuaneroProcessHelper processHelper;
    private readonly IApplicationComponentProvider applicationComponentProvider;
    private readonly IHostApplicationLifetime applicationLifetime;
    private readonly ILoggingAdapter logger = Context.GetLogger();

    public InitActor(
        IGrpcServer grpcServer,
        IHostApplicationLifetime applicationLifeTime,
        IQuaneroProcessHelper processHelper,
        IApplicationComponentProvider applicationComponentProvider,
        IActionActorWrapper actorActionWrapper) : base(applicationLifeTime)
    {
        this.grpcServer = grpcServer;
        this.processHelper = processHelper;
        this.applicationComponentProvider = applicationComponentProvider;
        this.applicationLifetime = applicationLifeTime;
        var grpcProps = GrpcSupervisorActor.GetProps(Context.System);
        this.grpcServerActor = actorActionWrapper.CreateActor(Context.System, grpcProps, "GrpcServerSupervisor");
        // This actor reference is what every gRPC service later reaches through
        // IGrpcServicesDependencies.
        var commandExecutionerProps = CommandExecutioner.Supervisor.GetProps(Context.System);
        this.commandExecutionerActor = actorActionWrapper.CreateActor(Context.System, commandExecutionerProps, "CommandExecutionSupervisor");
        this.WatchCriticalActor(this.grpcServerActor);
        this.WatchCriticalActor(this.commandExecutionerActor);
        Receive<Init>(this.OnStart);
    }

    public static Props GetProps(ActorSystem system)
    {
        return DependencyResolver.For(system).Props<InitActor>();
    }

    private void OnStart(Init e)
    {
        try
        {
            this.logger.Info("Starting MFEP service");
            var comp = this.applicationComponentProvider.GetComponentInfo(ApplicationComponent.ELEVATION_CLIENT);
            // The count is logged before the kill, so the log shows how many instances were found.
            this.logger.Info($"Count of running processes with name {comp.ProcessName} is {this.processHelper.GetProcessesByName(comp.ProcessName).Length} in system scope");
            this.processHelper.KillProcessWithName(comp.ProcessName);

            // This is registered before the start message is sent, because GrpcServer adds
            // singletons through builder configuration that only takes effect when Start builds
            // the host.
            IGrpcServicesDependencies dependency = new GrpcServicesDependencies(commandExecutionerActor);
            this.grpcServer.AddSingletonDependency(dependency);

            this.grpcServerActor.Tell(new GrpcServerMessage());
        }
        catch (Exception exception)
        {
            // A failure in any of these steps requests host shutdown instead of leaving a
            // half-started service.
            this.applicationLifetime.StopApplication();
            this.logger.Error(exception, "Error while starting MFEP service");
        }

        Sender.Tell(true);
    }
}
