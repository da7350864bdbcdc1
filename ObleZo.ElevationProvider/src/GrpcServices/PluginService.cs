/*
 * Handles plugin action RPCs. After the access token check, it decodes the JSON plugin and the
 * action name into a PluginAction, asks the command executioner actor for a bool, and returns that
 * bool as Status.
 */
namespace ObleZo.ElevationProvider.GrpcServices;

using Akka.Actor;
using Grpc.Core;
using ObleZo.ElevationProvider.GrpcServices.Dependencies;
using ObleZo.ElevationProvider.Actors.Messages.Plugin;
using Quanero.Plugin.Core;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ObleZo.Utilities.Abstract;
using ObleZo.Utilities.Constant;
using MFEPGrpcServices;

public class PluginService : MFEPGrpcServices.Plugin.PluginBase
{
    private IActorRef workerActor;
    private ILogger<PluginService> logger;
    private IAccessTokenManager accessTokenManager;

    public PluginService(
        IGrpcServicesDependencies dependency,
        IAccessTokenManager accessTokenManager,
        ILogger<PluginService> logger)
    {
        this.logger = logger;
        this.accessTokenManager = accessTokenManager;
        workerActor = dependency.CommandExecutionerActor;
    }

    public override async Task<PluginActionResponse> PerformActionOnPlugin(RequestPluginAction requestPluginAction, ServerCallContext context)
    {
        // Created up front so that the unauthorised path and the error path fill the same object.
        // On success, ErrorCode and ErrorMessage keep their defaults.
        var response = new PluginActionResponse();
        if (!accessTokenManager.ValidateAccessToken(requestPluginAction.AccessToken))
        {
            logger.LogError($"Plugin action request from a unauthorised client");
            response.ErrorCode = ErrorCodes.UNAUTHORISED_REQUEST_FOR_RPC;
            response.ErrorMessage = ErrorMessages.UNAUTHORISED_ERROR_MESSAGE;
            return response;
        }
        try
        {
            // Enum.Parse matches the member name case-sensitively and also accepts a numeric
            // string. An unknown name, bad JSON or a failed Ask all land in the catch below, which
            // leaves Status false.
            response.Status = await workerActor.Ask<bool>(new PluginAction(JsonConvert.DeserializeObject<Quanero.Plugin.Core.Plugin>(requestPluginAction.Plugin), (PluginActionTypes)Enum.Parse(typeof(PluginActionTypes), requestPluginAction.Method)));
        }
        catch (Exception e)
        {
            logger.LogError("Exception thrown while performing action on plugin." + e.ToString());
            response.ErrorCode = ErrorCodes.UNCATEGORIZED_ERROR_CODE;
            response.ErrorMessage = e.Message;
        }
        return response;
    }
}
