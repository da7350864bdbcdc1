/*
 * Reply to uninstall cleanup: an error code and a message, where the message is empty on success.
 */
namespace ObleZo.ElevationProvider.Actors.Messages.Cleanup;

public class UninstallationCleanupResponse
{
    public int ErrorCode { get; }

    public string ErrorMessage { get; }

    public UninstallationCleanupResponse(int errorCode, string errorMessage)
    {
        this.ErrorCode = errorCode;
        this.ErrorMessage = errorMessage;
    }
}
