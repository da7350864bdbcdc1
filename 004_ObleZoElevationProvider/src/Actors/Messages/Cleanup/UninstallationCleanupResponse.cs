namespace ObleZo.ElevationProvider.Actors.Messages.Cleanup;

public class UninstallationCleanupResponse
{
    public int ErrorCode { get; }

    public string ErrorMessage { get; }

    public UninstallationCleanupResponse(int erroCode, string errorMessage)
    {
        this.ErrorCode = erroCode;
        this.ErrorMessage = errorMessage;
    }
}
