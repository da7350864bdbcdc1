/*
 * Launches the main application when this view is created, then closes the window hosting the
 * view. The constructor starts LaunchMainAppAsync without awaiting it, so construction finishes
 * before the launch does. The process is started on a thread-pool thread, and the window is closed
 * on the UI thread afterwards. If any step throws, the error is logged and the window stays open.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using ObleZo.UninstallerUI.GARRALORUtilities;
using Quanero.Sharable;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Enums;
using Serilog;
using System;
using System.Diagnostics;
using System.Threading.Tasks;


namespace ObleZo.UninstallerUI.Views;

public partial class LaunchView : UserControl
{
    private IAppInfoFetcher appInfoFetcher = new AppInfoFetcher();
    public LaunchView()
    {
        InitializeComponent();
        LaunchMainAppAsync();
    }
    private async Task LaunchMainAppAsync()
    {
        try
        {
            Log.Information("LaunchView: Starting to launch main app");
            var installationDir = appInfoFetcher.InstallLocation;
            // InstallLocation must lack a trailing separator, e.g. "C:\App" gives
            // "C:\App\Application\ObleZo.exe".
            var mainAppPath = installationDir + @"\Application\ObleZo.exe";
            // Keeps Process.Start off the UI thread. On Mac the main app's bundle is opened.
            if (new SystemInfo().Platform == PLATFORM.MAC)
                await Task.Run(() => new QuaneroProcessHelperFactory(new SystemInfo()).Create().RunProcess("open", new List<string> { UpdaterConstants.VallaniaMainAppPathMac }));
            else
                await Task.Run(() => run(mainAppPath));
            Log.Information("LaunchView: Windows app launched successfully");

            // Window.Close must run on the UI thread, and InvokeAsync makes sure of that wherever
            // the continuation resumed.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Log.Information("LaunchView: Closing window");
                // GetTopLevel gives null when the view is not attached to a window, and then
                // nothing is closed.
                if (TopLevel.GetTopLevel(this) is Window window)
                {
                    window.Close();
                }
            });
        }
        catch (Exception ex)
        {
            // This also catches failures from starting the process, such as a missing executable.
            Log.Error(ex, "LaunchView: Error launching main app");
        }
    }

    /// <summary>
    /// Starts the executable without waiting for it to exit. Disposing the Process object releases
    /// only this handle, not the started application, and the returned 0 carries no status.
    /// </summary>
    private int run(string mainAppPath)
    {
        using var process = new Process
        {
            StartInfo =
            {
                FileName = mainAppPath,
                Arguments = "",
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };
        process.Start();
        return 0;
    }

}
