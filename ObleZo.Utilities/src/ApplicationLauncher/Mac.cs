/*
 * Starts components on macOS. The main application and the health listener are found through the
 * component provider. The first is launched with the shell command "open -n" and quoted arguments
 * and fails on any error output; the second runs as a direct process. The monitor service is
 * handled as a launchd agent instead. Its plist must exist in the system launch agents folder, and
 * the agent state read through the plist helper decides whether it is left as it is, reloaded, or
 * loaded for the first time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Interface;
using ObleZo.Utilities.Abstract;
using IPListHelper = ObleZo.Utilities.Abstract.IPListHelper;
using ObleZo.Utilities.Constant;

namespace ObleZo.Utilities.ApplicationLauncher
{
    public class Mac : IApplicationLauncher
    {
        private readonly IApplicationComponentProvider applicationComponentProvider;
        private readonly IQuaneroProcessHelper processHelper;
        private readonly IPListHelper pListHelper;
        private readonly IVersionHelper versionHelper;
        private readonly IFileSystem fileSystem;

        public Mac(IApplicationComponentProvider applicationComponentProvider,
            IQuaneroProcessHelper processHelper,
            IPListHelper pListHelper,
            IVersionHelper versionHelper,
            IFileSystem fileSystem)
        {
            this.applicationComponentProvider = applicationComponentProvider;
            this.processHelper = processHelper;
            this.pListHelper = pListHelper;
            this.versionHelper = versionHelper;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Launches the path that the provider returns for UPDATE_INSTALLER. Each value is
        /// single-quoted, so the command looks like open -n '/path/App.app' --args 'a' 'b'. Any
        /// text on standard error counts as failure even when the exit code is 0. The exception
        /// message is the error text, or a message with the command and exit code when the error
        /// text is empty.
        /// </summary>
        public void LaunchMainApplication(IList<string> args)
        {
            var componentInfo =
                applicationComponentProvider.GetComponentInfo(ApplicationComponent.UPDATE_INSTALLER);

            var openCmd =
                "open -n " + QuoteForShell(componentInfo.Path) + " --args " +
                string.Join(" ", args.Select(QuoteForShell));

            var (exitCode, _, stdErr) = processHelper.ExecCommand(openCmd);
            if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
            {
                var errorMessage = string.IsNullOrEmpty(stdErr) ? $"Command {openCmd} exited with code {exitCode}" : stdErr;
                throw new Exception(errorMessage);
            }
        }

        public void LaunchHls(IList<string> args)
        {
            var hlsComponentInfo =
                applicationComponentProvider.GetComponentInfo(
                    ApplicationComponent.HEALTH_LISTENER);

            processHelper.RunProcess(hlsComponentInfo.Path, args);
        }

        /// <summary>
        /// Four cases are possible. With no agent info, the agent is simply loaded. If the agent is
        /// running and hardRestart is false, the method returns. If the agent is loaded but not
        /// running, it is unloaded, with errors ignored, and then loaded. If hardRestart is set and
        /// info exists, it is unloaded, with errors passed on, and then loaded. The args parameter
        /// is not passed to launchd.
        /// </summary>
        public void LaunchMS(IList<string> args, bool hardRestart = false)
        {
            var filePath = Path.Combine(pListHelper.SystemLaunchAgentsDir, Plists.MS_PLIST_FILE_NAME);

            if (!fileSystem.File.Exists(filePath))
            {
                throw new FileNotFoundException("Monitor Service plist file not found at: " + filePath);
            }

            var currentAgentInfo = pListHelper.GetLaunchAgentInfo(Plists.MS_PLIST_LABEL);
            var isAgentRunning = currentAgentInfo != null && IsAgentRunning(currentAgentInfo);

            if (currentAgentInfo != null && hardRestart)
            {
                pListHelper.UnloadLaunchAgent(filePath);
                isAgentRunning = false;
                currentAgentInfo = null;
            }

            if (isAgentRunning == true)
            {
                return;
            }

            if (currentAgentInfo != null && !isAgentRunning)
            {
                try
                {
                    pListHelper.UnloadLaunchAgent(filePath);
                }
                catch { }
            }

            pListHelper.LoadLaunchAgent(filePath);
        }

        /// <summary>
        /// Finds the text after a tab plus "state = " up to the end of that line, and checks only
        /// the first match. A line such as "\tstate = running" gives true, and "\tstate = waiting"
        /// gives false. If no state line exists the result is false. Any extra characters after the
        /// word also give false.
        /// </summary>
        private bool IsAgentRunning(string agentInfo)
        {
            var key = "state";
            var pattern = @"(?<=\t" + key + " = ).*(?=\n*)";
            var matches = Regex.Matches(agentInfo, pattern);
            if (matches.Count != 0)
            {
                return matches[0].Value == "running";
            }
            return false;
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' so the shell
        /// reads it literally. For example, it's becomes 'it'\''s', and null becomes ''.
        /// </summary>
        private static string QuoteForShell(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
