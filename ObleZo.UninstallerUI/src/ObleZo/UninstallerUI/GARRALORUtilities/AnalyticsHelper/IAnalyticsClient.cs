using System.Threading.Tasks;

namespace ObleZo.UninstallerUI.GARRALORUtilities.AnalyticsHelper
{
    public interface IAnalyticsClient
    {
        /// <summary>
        /// Sends an event to the analytics service.
        /// </summary>
        /// <param name="content">Content containing the analytics event.</param>
        /// <returns>Returns true if succeeded.</returns>

        Task<bool> SendEventAsync(string content);

        /// <summary>
        /// Same shape as SendEventAsync, a string in and a bool out; callers choose which method
        /// sends an event.
        /// </summary>
        Task<bool> SendAdobeEventAsync(string content);
    }
}
