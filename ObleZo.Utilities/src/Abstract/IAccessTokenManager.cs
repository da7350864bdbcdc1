/*
 * Contract for creating an access token and checking whether a token is valid.
 */
namespace ObleZo.Utilities.Abstract
{
    public interface IAccessTokenManager
    {
        string GenerateAccessToken();

        bool ValidateAccessToken(string token);
    }
}
