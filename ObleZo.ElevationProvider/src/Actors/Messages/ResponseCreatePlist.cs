/*
 * Reply to CreatePlist. Note that the constructor takes the message before the code.
 */
namespace ObleZo.ElevationProvider.Actors.Messages;

public class ResponseCreatePlist
{
    public ResponseCreatePlist(string message, int code)
    {
        ErrorMessage = message;
        ErrorCode = code;
    }

    public string ErrorMessage { get; }

    public int ErrorCode { get; }
}
