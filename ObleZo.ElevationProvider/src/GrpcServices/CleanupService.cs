/*
 * Exposes uninstall cleanup over gRPC by asking the command executioner actor and copying its
 * error code and message into the protobuf reply.
 */
namespace ObleZo.ElevationProvider.GrpcServices;

using Akka.Actor;
using Grpc.Core;
using ObleZo.ElevationProvider.Actors.Messages.Cleanup;
using ObleZo.ElevationProvider.GrpcServices.Dependencies;
using MFEPGrpcServices;

public class CleanupService : Cleanup.CleanupBase
{
    private readonly IActorRef commandExecutionerActor;

    public CleanupService(IGrpcServicesDependencies dependency)
    {
        this.commandExecutionerActor = dependency.CommandExecutionerActor;
    }

    public override async Task<ResponseUninstallationCleanup> UninstallCleanup(RequestUninstallationCleanup request, ServerCallContext context)
    {
        // The content of the gRPC request is not used, and only the actor's
        // UninstallationCleanupResponse shapes the result.
        var res = await this.commandExecutionerActor.Ask<UninstallationCleanupResponse>(new UninstallationCleanupRequest());

        return new ResponseUninstallationCleanup
        {
            ErrorCode = res.ErrorCode,
            ErrorMessage = res.ErrorMessage,
        };
    }
}
