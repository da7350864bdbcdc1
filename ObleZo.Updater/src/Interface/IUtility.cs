/*
 * Contract for reading server version details and testing whether a URL is reachable.
 */
using ObleZo.Utilities.Model;

namespace ObleZo.Updater.Interface
{
    public interface IUtility
    {
        AppServerVersionDetail? GetAppServerVersionDetail();

        Task<bool> CheckUrlAccessibility(string url);
    }
}
