/*
 * Checks the request's secret key against a constant and, on a match, returns SUCCESS with a
 * freshly generated token from the injected IAccessTokenManager.
 */
using Grpc.Core;
using GrpcServices;
using ObleZo.Utilities.Abstract;
using ObleZo.Utilities.Constant;
using GrpcConstant = ObleZo.Utilities.Constant.Grpc;

namespace ObleZo.Utilities.GrpcServices;

/// <summary>
/// Gives a client that presents the MFEP secret an access token for the other calls.
/// </summary>
public class AuthenticationService(IAccessTokenManager accessTokenManager) : Authentication.AuthenticationBase
{
    public override Task<AuthenticationResponse> Authenticate(AuthenticationRequest request, ServerCallContext context)
    {
        // A wrong or missing key gets UNAUTHORISED_REQUEST_FOR_RPC and a message but no token;
        // this path never calls the token manager.
        if (request.SecretKey != GrpcConstant.SECRET_KEY_MFEP)
        {
            return Task.FromResult(new AuthenticationResponse
            {
                ErrorCode = ErrorCodes.UNAUTHORISED_REQUEST_FOR_RPC,
                ErrorMessage = "Invalid secret key",
            });
        }

        return Task.FromResult(new AuthenticationResponse
        {
            AccessToken = accessTokenManager.GenerateAccessToken(),
            ErrorCode = ErrorCodes.SUCCESS,
        });
    }
}
