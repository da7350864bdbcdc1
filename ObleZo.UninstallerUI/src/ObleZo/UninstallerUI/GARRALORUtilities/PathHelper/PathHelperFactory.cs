/*
 * Picks a Mac or Windows path helper from the platform that systemInfo reports, passing each the
 * same build info. Every call to Create builds a new helper.
 */
using System;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Helper.PathHelper.Win;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.UninstallerUI.GARRALORUtilities.PathHelper
{
    public class PathHelperFactory : IPathHelperFactory
    {
        private readonly ISystemInfo systemInfo;
        private readonly IBuildInfo buildInfo;

        public PathHelperFactory(ISystemInfo systemInfo, IBuildInfo buildInfo)
        {
            this.systemInfo = systemInfo;
            this.buildInfo = buildInfo;
        }

        public IPathHelper Create()
        {
            // Any platform other than MAC or WIN throws PlatformNotSupportedException instead of
            // returning null.
            switch (this.systemInfo.Platform)
            {
                case PLATFORM.MAC:
                    return new Quanero.Sharable.Common.Helper.PathHelper.Mac.PathHelper(this.buildInfo);
                case PLATFORM.WIN:
                    return new Quanero.Sharable.Common.Helper.PathHelper.Win.PathHelper(this.buildInfo);
                default:
                    throw new PlatformNotSupportedException();
            }
        }
    }
}
