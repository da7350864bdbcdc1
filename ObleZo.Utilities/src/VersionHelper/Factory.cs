/*
 * Picks the version helper for the running platform and builds a new one on each Create call; the
 * Mac helper reads the installed app's Info.plist, and the Windows helper is handed the build
 * info.
 */
using System;
using ObleZo.Utilities.Abstract;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Utilities.VersionHelper
{
    public class Factory : IVersionHelperFactory
    {
        private readonly ISystemInfo systemInfo;
        private readonly IBuildInfo buildInfo;

        public Factory(ISystemInfo sysInfo, IBuildInfo buildInfo)
        {
            systemInfo = sysInfo;
            this.buildInfo = buildInfo;
        }

        /// <summary>
        /// Only Mac and Win are supported; any other platform throws.
        /// </summary>
        public IVersionHelper Create()
        {
            // Any platform value other than MAC or WIN reaches the default branch and throws.
            switch (systemInfo.Platform)
            {
                case PLATFORM.MAC:
                    return new Mac();
                case PLATFORM.WIN:
                    return new Win(buildInfo);
                default:
                    throw new PlatformNotSupportedException();
            }
        }
    }
}
