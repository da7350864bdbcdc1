/*
 * Declares version operations: fetching server version detail, comparing two version strings and
 * reading the current app version. A separate factory creates IVersionHelper instances.
 */
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper
{
    public interface IVersionHelper
    {
        public AppServerVersionDetail GetAppServerVersionDetail();
        /// <summary>
        /// Returns an int that orders the two version strings.
        /// </summary>
        public int CompareAppVersion(string existingVersion, string serverVersion);
        public string GetCurrentAppVersion();
    }
    public interface IVersionHelperFactory
    {
        IVersionHelper Create();
    }

}
