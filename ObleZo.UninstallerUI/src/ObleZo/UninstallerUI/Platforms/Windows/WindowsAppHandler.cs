/*
 * Handles Windows startup arguments. When an --updater flag is present it starts a background
 * sequence that registers the app for restart with --launch, waits ten seconds and then installs
 * an app installer package from the --url value. The other arguments have no effect beyond
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Quanero.Sharable.Common.Interface;
using ObleZo.UninstallerUI.Enums;
using Serilog;

namespace ObleZo.UninstallerUI.Platforms.Windows;

public class WindowsAppHandler : IPlatformHandler
{
    /// <summary>
    /// A failed install is thrown after logging; when this runs from ProcessCommandLineArgs the
    /// task is discarded, so the exception ends only that background task.
    /// </summary>
    public async Task CheckForAppInstallerUpdatesAndLaunchAsync(string url)
    {
        try
        {
            Log.Information("Checking for Windows app installer updates: {Url}", url);

            // Register application restart
            bool restartRegistered = WinUninstallerCoreWrapper.RegisterApplicationRestart("--launch");
            Log.Information("Application restart registered: {Result}", restartRegistered);

            // Wait for the current app to close
            await Task.Delay(10000); // 10 seconds delay

            // Install the app package
            bool success = WinUninstallerCoreWrapper.InstallAppInstallerPackage(url);

            // Restart registration has already happened by this point, even if the install then
            // fails and throws.
            if (success)
            {
                Log.Information("Windows app installer update completed successfully");
            }
            else
            {
                throw new Exception("Failed to install app installer package");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error during Windows app installer update");
            throw;
        }
    }

    /// <summary>
    /// Passes straight to argument parsing; the mode value does not change what happens.
    /// </summary>
    public void ProcessApplicationMode(ApplicationMode mode, string[] args)
    {
        ProcessCommandLineArgs(args);
    }

    public void ProcessCommandLineArgs(string[] args)
    {
        try
        {
            Log.Information("Processing Windows command line arguments: {Args}", string.Join(",", args));

            // Splits at the first '=' only, so for "--url=a=b" the value is "a=b"; an argument
            // with no '=' maps to an empty string.
            var getPair = (string arg) => arg.Split('=', 2);
            // ToDictionary throws ArgumentException on a repeated key, so giving a flag twice (for
            // example --url=a --url=b) is logged and rethrown by the catch below.
            IDictionary<string, string> argDic = args.ToDictionary(x => getPair(x)[0],
                                                                   y => getPair(y).Length > 1
                                                                   ? getPair(y)[1] : "");

            // For example, --updater --url=X yields keys "--updater" mapped to "" and "--url"
            // mapped to "X", so the update uses X.
            if (argDic.ContainsKey("--updater"))
            {
                var url = string.Empty;
                // On a miss TryGetValue overwrites url with null, so without --url the
                // empty-string initializer does not survive and null is passed on.
                argDic.TryGetValue("--url", out url);
                Log.Information("Updater mode detected with URL: {Url}", url);

                // Fire-and-forget: this method returns at once while the update runs on the thread
                // pool, so the ten-second wait does not block startup.
                _ = Task.Run(async () =>
                {
                    await CheckForAppInstallerUpdatesAndLaunchAsync(url);
                });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error processing Windows command line arguments");
            throw;
        }
    }
}
