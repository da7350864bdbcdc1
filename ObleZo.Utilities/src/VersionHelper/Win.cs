/*
 * Takes the current app version directly from the injected build information rather than from any
 * file.
 */
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Utilities.VersionHelper
{
    public class Win : Base
    {
        private readonly IBuildInfo buildInfo;

        public Win(IBuildInfo buildInfo)
        {
            this.buildInfo = buildInfo;
        }

        public override string GetCurrentAppVersion()
        {
            return buildInfo.Version;
        }
    }
}
