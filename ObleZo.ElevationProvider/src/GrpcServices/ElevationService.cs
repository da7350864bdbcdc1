/*
 * Serves the package install and plist RPCs. Each call first checks the access token. On failure
 * it answers with an unauthorised error without contacting the actor; otherwise it passes a
 * message to the command executioner actor.
 */
namespace ObleZo.ElevationProvider.GrpcServices;

using Akka.Actor;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using ObleZo.ElevationProvider.Actors.Messages;
using ObleZo.ElevationProvider.GrpcServices.Dependencies;
using ObleZo.Utilities.Abstract;
using MFEPGrpcServices;
using ObleZo.Utilities.Constant;

public class ElevationService : Elevation.ElevationBase
{
    private readonly IActorRef workerActor;
    private readonly ILogger<ElevationService> logger;
    private readonly IAccessTokenManager accessTokenManager;

    public ElevationService(IGrpcServicesDependencies dependency, IAccessTokenManager accessTokenManager, ILogger<ElevationService> logger)
    {
        this.logger = logger;
        this.accessTokenManager = accessTokenManager;
        this.workerActor = dependency.CommandExecutionerActor;
    }

    /// <summary>
    /// The message is told, not asked, so SUCCESS means only that the install request was queued,
    /// not that the installer ran or succeeded.
    /// </summary>
    public override Task<ResponseInstallPkg> InstallPkg(RequestInstallPkg requestInstallPkg, ServerCallContext context)
    {
        // The token is validated before anything else, so a rejected call has no side effect.
        if (!this.accessTokenManager.ValidateAccessToken(requestInstallPkg.AccessToken))
        {
            this.logger.LogError("Install Pkg Request Came from a unauthorised client");
            return Task.FromResult(new ResponseInstallPkg
            {
                ErrorCode = ErrorCodes.UNAUTHORISED_REQUEST_FOR_RPC,
                ErrorMessage = ErrorMessages.UNAUTHORISED_ERROR_MESSAGE,
            });
        }

        this.workerActor.Tell(new InstallPkg());
        return Task.FromResult(new ResponseInstallPkg
        {
            ErrorCode = ErrorCodes.SUCCESS,
            ErrorMessage = string.Empty,
        });
    }

    /// <summary>
    /// Waits for the actor's ResponseCreatePlist and copies its message and code unchanged, so the
    /// client sees whatever result the plist write produced.
    /// </summary>
    public override async Task<CreatePlistResponse> CreatePlist(RequestCreatePlist requestCreatePlist, ServerCallContext context)
    {
        if (!this.accessTokenManager.ValidateAccessToken(requestCreatePlist.AccessToken))
        {
            this.logger.LogError("CreatePlist request came from a unauthorised client");
            return new CreatePlistResponse
            {
                    ErrorCode = ErrorCodes.UNAUTHORISED_REQUEST_FOR_RPC,
                    ErrorMessage = ErrorMessages.UNAUTHORISED_ERROR_MESSAGE,
            };
        }
        ResponseCreatePlist response = await this.workerActor.Ask<ResponseCreatePlist>(new CreatePlist());
        return new CreatePlistResponse
        {
            ErrorMessage = response.ErrorMessage,
            ErrorCode = response.ErrorCode,
        };
    }
}
