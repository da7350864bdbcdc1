/*
 * Picks the platform-specific IApplicationLauncher from the platform that ISystemInfo reports. The
 * constructor only stores its seven dependencies. Each call to Create builds a new launcher and
 * passes on just the dependencies that platform's constructor takes: the Mac launcher gets the
 * plist, version and file system helpers, and the Windows launcher gets the system user info. Any
 * platform other than MAC or WIN is rejected when Create is called, not when the factory is
 * constructed.
 */
using System;
using System.IO.Abstractions;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using ObleZo.Utilities.Abstract;
using IPListHelper = ObleZo.Utilities.Abstract.IPListHelper;
using ObleZo.Utilities.Constant;

namespace ObleZo.Utilities.ApplicationLauncher
{
    /// <summary>
    /// Application Launcher factory based on user platform.
    /// </summary>
    public class ApplicationLauncherFactory
    {
        private readonly ISystemInfo systemInfo;
        private readonly IQuaneroProcessHelper processHelper;
        private readonly IApplicationComponentProvider applicationComponentProvider;
        private readonly IPListHelper pListHelper;
        private readonly IVersionHelper versionHelper;
        private readonly IFileSystem fileSystem;
        private readonly ISysUserInfo sysUserInfo;

        public ApplicationLauncherFactory(ISystemInfo systemInfo,
            IQuaneroProcessHelper processHelper,
            IApplicationComponentProvider applicationComponentProvider,
            IPListHelper pListHelper,
            IVersionHelper versionHelper,
            IFileSystem fileSystem,
            ISysUserInfo sysUserInfo)
        {
            this.systemInfo = systemInfo;
            this.processHelper = processHelper;
            this.applicationComponentProvider = applicationComponentProvider;
            this.pListHelper = pListHelper;
            this.versionHelper = versionHelper;
            this.fileSystem = fileSystem;
            this.sysUserInfo = sysUserInfo;
        }

        /// <summary>
        /// Reads Platform on every call, so a launcher is built for the platform value at that
        /// moment. Nothing is cached, and two calls return two separate instances. For any value
        /// not matched below, a PlatformNotSupportedException is thrown, so callers on other
        /// systems must not call Create.
        /// </summary>
        public IApplicationLauncher Create()
        {
            switch (systemInfo.Platform)
            {
                case PLATFORM.MAC:
                    return new Mac(applicationComponentProvider, processHelper, pListHelper, versionHelper, fileSystem);
                case PLATFORM.WIN:
                    return new Win(applicationComponentProvider, processHelper, sysUserInfo);
                default:
                    throw new PlatformNotSupportedException();
            }
        }
    }
}
