/*
 * Gives gRPC services the command executioner actor to send work to.
 */
using Akka.Actor;

namespace ObleZo.ElevationProvider.GrpcServices.Dependencies
{
    public interface IGrpcServicesDependencies
    {
        IActorRef CommandExecutionerActor { get; }
    }
}
