/*
 * Picks the version helper for the current platform: Create reads the platform from the injected
 * system info and returns a Mac helper, or a Windows helper built with the injected app info
 * fetcher.
 */
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using System;

namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper
{
    public class Factory : IVersionHelperFactory
    {
        private ISystemInfo systemInfo;
        private IAppInfoFetcher appInfoFetcher;

        public Factory(ISystemInfo sysInfo, IAppInfoFetcher appInfoFetcher)
        {
            systemInfo = sysInfo;
            this.appInfoFetcher = appInfoFetcher;
        }

        public IVersionHelper Create()
        {
            switch (systemInfo.Platform)
            {
                case PLATFORM.MAC:
                    return new Mac();

                case PLATFORM.WIN:
                    return new Win(appInfoFetcher);

                default:
                    // Any platform other than MAC or WIN ends here, so Create never returns null.
                    throw new PlatformNotSupportedException();
            }
        }
    }
}
