/*
 * Starts components on Windows by running each one's executable path, as resolved through the
 * component provider, directly with the given arguments. The main application entry starts the
 * component registered as UPDATE_INSTALLER, and the health listener and monitor service use their
 * own component keys. Only the monitor service supports a hard restart. For that, it first kills
 * processes running from the same executable path for the current user name.
 */
using System.Collections.Generic;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Utilities.ApplicationLauncher
{
    public class Win : IApplicationLauncher
    {
        private readonly IApplicationComponentProvider applicationComponentProvider;
        private readonly IQuaneroProcessHelper processHelper;
        private readonly ISysUserInfo sysUserInfo;

        public Win(IApplicationComponentProvider applicationComponentProvider,
            IQuaneroProcessHelper processHelper,
            ISysUserInfo sysUserInfo)
        {
            this.applicationComponentProvider = applicationComponentProvider;
            this.processHelper = processHelper;
            this.sysUserInfo = sysUserInfo;
        }

        public void LaunchMainApplication(IList<string> args)
        {
            var componentInfo =
                applicationComponentProvider.GetComponentInfo(ApplicationComponent.UPDATE_INSTALLER);
            processHelper.RunProcess(componentInfo.Path, args);
        }

        public void LaunchHls(IList<string> args)
        {
            var componentInfo =
                applicationComponentProvider.GetComponentInfo(ApplicationComponent.HEALTH_LISTENER);
            processHelper.RunProcess(componentInfo.Path, args);
        }

        /// <summary>
        /// Without hardRestart, this method does no check of its own for an instance that is
        /// already running before it starts the path again. With hardRestart, the kill step always
        /// runs before the new start.
        /// </summary>
        public void LaunchMS(IList<string> args, bool hardRestart = false)
        {
            var MSCompInfo =
                applicationComponentProvider.GetComponentInfo(ApplicationComponent.MONITOR_SERVICE);

            if (hardRestart)
            {
                processHelper.KillProcessByExePath(MSCompInfo.Path, sysUserInfo.CurrentUserName);
            }

            processHelper.RunProcess(MSCompInfo.Path, args);
        }
    }
}
