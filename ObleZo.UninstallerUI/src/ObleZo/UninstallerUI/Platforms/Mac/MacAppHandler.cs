/*
 * Relaunches the macOS application from a copy under /tmp. RunUpdater checks where the app runs;
 * if it is outside a temp path, it calls Copy to duplicate the bundle with ditto, calls Start to
 * open the copy with the updater flag, and then kills the current process. Copy and Start both run
 * their command through /bin/bash -c via the shared process helper. Each throws on a nonzero exit
 * code and logs before rethrowing. The constructor builds its own system info, process helper and
 * uninstaller, so nothing is injected.
 */
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Interface;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ObleZo.UninstallerUI.Enums;

namespace ObleZo.UninstallerUI.Platforms.Mac
{
    public class MacAppHandler : IPlatformHandler
    {
        private const string UninstallerHelperExecName = "ObleZoService";
        public const string UninstallerHelperExecPath = "/Applications/ObleZo/.Components/Services/CoreServices/ObleZoService";
        private const string TempPath = "/tmp";
        private const string UpdaterMode = "--updater";
        private const string UninstallerMode = "--uninstaller";
        private const string TempVallaniaFontManagerRunPath = "/tmp/ObleZo Manager.app";
        private const string TempUninstallerHelperExecPath = "/tmp/ObleZoService";

        private readonly IMacUninstaller _macUninstaller;
        private readonly IQuaneroProcessHelper _processHelper;

        public MacAppHandler()
        {
            ISystemInfo systemInfo = new Quanero.Sharable.SystemInfo();
            _processHelper = new QuaneroProcessHelperFactory(systemInfo).Create();
            // The same process helper goes to the uninstaller, so location lookups and shell
            // commands use one helper instance.
            _macUninstaller = new MacUninstaller(_processHelper);
        }

        public string GetApplicationLocation()
        {
            return _macUninstaller.GetApplicationLocation();
        }

        public void Copy(string source, string destination)
        {
            try
            {
                // ditto copies the whole bundle directory tree. Each path sits in single quotes so
                // spaces such as the one in "ObleZo Manager.app" stay part of one argument.
                string script = $"ditto '{EscapeSingleQuotes(source)}' '{EscapeSingleQuotes(destination)}'";
                // bash -c takes the whole script as its command string, and the list passed below
                // holds just this one element.
                string args = $"-c \"{script}\"";
                var (exitCode, output, error) = _processHelper.ExecProcess("/bin/bash", new List<string> { args });
                
                if (exitCode == 0)
                {
                    Log.Information("Successfully copied from {Source} to {Destination}", source, destination);
                }
                else
                {
                    Log.Error("Failed to copy from {Source} to {Destination}. Exit code: {ExitCode}, Error: {Error}", source, destination, exitCode, error);
                    // A nonzero exit becomes an exception carrying the stderr text; the catch
                    // below logs it a second time and rethrows it unchanged.
                    throw new Exception($"Copy operation failed with exit code {exitCode}: {error}");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during copy operation");
                throw;
            }
        }

        public void Start(string mode)
        {
            try
            {
                // open launches the copied bundle and hands everything after --args to the app;
                // the run path is a quote-free constant, so only the mode is escaped.
                string args = $"-c \"open '{TempVallaniaFontManagerRunPath}' --args '{EscapeSingleQuotes(mode)}'\"";
                var (exitCode, output, error) = _processHelper.ExecProcess("/bin/bash", new List<string> { args });
                
                if (exitCode == 0)
                {
                    Log.Information("Successfully started application with mode: {Mode}", mode);
                }
                else
                {
                    Log.Error("Failed to start application with mode {Mode}. Exit code: {ExitCode}, Error: {Error}", mode, exitCode, error);
                    throw new Exception($"Start operation failed with exit code {exitCode}: {error}");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during start operation");
                throw;
            }
        }

        public void ProcessApplicationMode(ApplicationMode mode, string[] args)
        {
            // The mode argument is not read; every call goes to RunUpdater with the same args.
            RunUpdater(args);
        }

        public void RunUpdater(string[] args)
        {
            try
            {
                Log.Information("Running macOS updater with args: {Args}", string.Join(",", args));
                var appLocation = GetApplicationLocation();
                
                // Substring test: a location such as /tmp/ObleZo Manager.app counts as already
                // relaunched, so a run from the copied location takes the else branch instead of
                // copying again.
                if (!appLocation.Contains("tmp"))
                {
                    Log.Information("Copying application to temp location for update");
                    Copy(UpdaterConstants.GARRALORAppPathMac, TempVallaniaFontManagerRunPath);
                    Start(UpdaterMode);
                    // Kill ends this process at once, leaving the /tmp copy running in updater
                    // mode; nothing after this line runs.
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    Log.Information("Application already running from temp location");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error running macOS updater");
                throw;
            }
        }

        private static string EscapeSingleQuotes(string value)
        {
            // Closes the quote, adds an escaped quote and reopens it: it's becomes it'\''s, which
            // the shell reads back as it's inside single quotes. Null input returns null.
            return value?.Replace("'", "'\\''");
        }
    }
}
