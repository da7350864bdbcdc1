/*
 * Carries the command executioner actor reference that InitActor registers as a singleton and that
 * each gRPC service reads when it is constructed.
 */
namespace ObleZo.ElevationProvider.GrpcServices.Dependencies;

using Akka.Actor;

public class GrpcServicesDependencies : IGrpcServicesDependencies
{
    public GrpcServicesDependencies(IActorRef commandExecutionerActor)
    {
        this.CommandExecutionerActor = commandExecutionerActor;
    }

    public IActorRef CommandExecutionerActor { get; }
}
