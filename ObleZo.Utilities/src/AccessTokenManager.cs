/*
 * Issues random GUID strings as access tokens and keeps them in memory, so validation succeeds
 * only for tokens that this same instance generated.
 */
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities;

public class AccessTokenManager : IAccessTokenManager
{
    private readonly HashSet<string> tokenList = new HashSet<string>();

    public string GenerateAccessToken()
    {
        var token = Guid.NewGuid().ToString();
        tokenList.Add(token);
        return token;
    }

    public bool ValidateAccessToken(string token)
    {
        return tokenList.Contains(token);
    }
}
