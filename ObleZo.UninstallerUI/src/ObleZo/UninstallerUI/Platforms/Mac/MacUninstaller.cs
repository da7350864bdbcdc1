/*
 * Removes the macOS app by running rm through bash via an injected process helper, in a fixed
 * order: the main bundle, then a hidden components directory, then a per-user preferences plist.
 * Every deletion goes through the helper, and each step logs its exit code. A nonzero exit only
 * logs a warning and the sequence continues, while an exception from the helper or the directory
 * checks is logged and rethrown to the caller.
 */
using System.Reflection;
using Quanero.Sharable.Common.Interface;
using Serilog;

namespace ObleZo.UninstallerUI.Platforms.Mac;

public class MacUninstaller : IMacUninstaller
{
    /// <summary>
    /// Runs an external program and returns a tuple that this class reads as exit code, output text
    /// and error text.
    /// </summary>
    private readonly IQuaneroProcessHelper _processHelper;

    public MacUninstaller(IQuaneroProcessHelper processHelper)
    {
        _processHelper = processHelper;
    }

    public string GetApplicationLocation()
    {
        // This is the path of the entry assembly file itself, not the folder that contains it.
        var location = Assembly.GetEntryAssembly().Location;
        Log.Information("Mac application location: {Location}", location);
        return location;
    }

    public void UninstallApp()
    {
        try
        {
            Log.Information("Starting macOS application uninstallation");

            // First, try to find and remove the application bundle
            var appBundlePath = UpdaterConstants.VallaniaMainAppPathMac;

            // Deletion runs only when the directory exists; when it is absent the method warns and
            // still goes on to the remaining removals.
            if (System.IO.Directory.Exists(appBundlePath))
            {
                // Use rm -rf to remove the entire application bundle
                string cmdStr = "rm -rf '" + appBundlePath + "'";
                string command = "-c \"" + cmdStr + "\"";

                var (exitCode, output, error) = _processHelper.ExecProcess("/bin/bash", [command]);

                // A nonzero exit is logged, not thrown, so a failed bundle removal still reaches
                // the component cleanup below.
                if (exitCode == 0)
                {
                    Log.Information("Successfully removed ObleZo application bundle");
                }
                else
                {
                    Log.Warning("Failed to remove application bundle. Exit code: {ExitCode}, Error: {Error}",
                               exitCode, error);
                }
            }
            else
            {
                Log.Warning("Application bundle not found at expected location: {AppPath}", appBundlePath);
            }

            // Also remove the additional components directory
            RemoveAdditionalComponents();

            Log.Information("macOS application uninstallation completed");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error during macOS app uninstallation");
            // Rethrows after logging so the caller learns that the uninstall did not finish.
            throw;
        }
    }

    /// <summary>
    /// Deletes the hidden components directory when it exists, then always attempts the preferences
    /// file; rm -f exits with zero when the file is already gone, so only other failures produce a
    /// warning.
    /// </summary>
    private void RemoveAdditionalComponents()
    {
        try
        {
            // Remove the additional components directory
            var componentsPath = "/Applications/ObleZo/.Components";

            if (System.IO.Directory.Exists(componentsPath))
            {
                string cmdStr = "rm -rf '" + componentsPath + "'";
                string command = "-c \"" + cmdStr + "\"";

                var (exitCode, output, error) = _processHelper.ExecProcess("/bin/bash", [command]);

                if (exitCode == 0)
                {
                    Log.Information("Successfully removed service components");
                }
                else
                {
                    Log.Warning("Failed to remove service components. Exit code: {ExitCode}, Error: {Error}",
                               exitCode, error);
                }
            }

            // Also try to remove user-specific preferences
            var userPrefsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library/Preferences/com.vallania.fonts.plist");
            // UserProfile resolves to the home directory, so the target is that plist under
            // Library/Preferences in the current user's home.
            string prefsCmdStr = "rm -f '" + userPrefsPath + "'";
            string prefsCommand = "-c \"" + prefsCmdStr + "\"";

            // Same tuple as above, read by position: Item1 is the exit code and Item3 the error
            // text used in the warning.
            var result = _processHelper.ExecProcess("/bin/bash", [prefsCommand]);
            int prefsExitCode = result.Item1;
            string prefsOutput = result.Item2;
            string prefsError = result.Item3;

            if (prefsExitCode == 0)
            {
                Log.Information("Successfully removed user preferences");
            }
            else
            {
                Log.Warning("Failed to remove user preferences. Exit code: {ExitCode}, Error: {Error}",
                           prefsExitCode, prefsError);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error removing additional components");
            // The rethrow lands in UninstallApp's catch, so one failure is logged twice before it
            // reaches the caller.
            throw;
        }
    }
}
