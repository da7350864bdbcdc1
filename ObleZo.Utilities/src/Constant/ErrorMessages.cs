/*
 * Holds the message text returned for an invalid access token.
 */
namespace ObleZo.Utilities.Constant
{
    public static class ErrorMessages
    {
        public static readonly string UNAUTHORISED_ERROR_MESSAGE = "Invalid Access Token";
    }
}
