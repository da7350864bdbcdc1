/*
 * Shows an update-in-progress view and closes its window once the installed app version changes.
 * The constructor records the starting version and start time, binds the view model, then starts
 * two 5-second timers. One timer polls the version and, after five minutes, shows a failure
 * notice. The other moves the progress bar up by one point per tick until it reaches 100. Both
 * timers fire off the UI thread, so all control and view model changes are posted to the Avalonia
 * dispatcher.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using ObleZo.UninstallerUI.GARRALORUtilities;
using ObleZo.UninstallerUI.GARRALORUtilities.LocalizationHelper;
using ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper;
using ObleZo.UninstallerUI.ViewModels;
using Quanero.Sharable;
using Quanero.Sharable.Common.Interface;
using Serilog;
using System;
using System.Threading;
using System.Timers;

namespace ObleZo.UninstallerUI.Views;
public partial class UpdaterView : UserControl
{
    private UpdateViewModel updateViewModel = new UpdateViewModel();
    /// <summary>
    /// This is the number of minutes after construction before the status text switches to the
    /// failed-state message.
    /// </summary>
    private const double UpdateWaitTimeInMin = 5;
    private readonly IVersionHelper versionHelper;
    /// <summary>
    /// The version captured at construction is the baseline that every poll compares against.
    /// </summary>
    private string appVersion;
    private System.Timers.Timer checkUpdateTimer;
    private System.Timers.Timer progressBarTimer;
    private DateTime updateStartTime;
    private ISystemInfo systemInfo;
    private IAppInfoFetcher appInfoFetcher;

    public UpdaterView()
    {
        systemInfo = new SystemInfo();
        appInfoFetcher = new AppInfoFetcher();
        versionHelper = new Factory(systemInfo, appInfoFetcher).Create();
        appVersion = versionHelper.GetCurrentAppVersion();
        // This must be set before the timers start, so elapsed time counts from when the view was
        // created.
        updateStartTime = DateTime.Now;

        DataContext = updateViewModel;

        Log.Information("CurrentAppVersion: " + appVersion);
        InitializeComponent();

        StartCheckUpdateCompleteTimer();
    }

    private void CheckUpdateComplete(object sender, ElapsedEventArgs e)
    {
        var timeElapsed = DateTime.Now - updateStartTime;

        //Show the UpdateTakingLongerThanExpected status if UpdateWaitTime has elapsed.
        if (timeElapsed.TotalMinutes > UpdateWaitTimeInMin)
        {
            Dispatcher.UIThread.Post(() =>
            {
                updateViewModel.UpdateStatusText = Localization.GetValueByKey(UpdaterConstants.UpdateFailedStateText);
            });
            // The version is still polled, so an update that ends after the notice closes the view.
        }

        Log.Information("Checking for Updated AppVersion: " + versionHelper.GetCurrentAppVersion());

        var updatedAppVersion = versionHelper.GetCurrentAppVersion();
        // A negative result is treated as the update having landed, because the baseline is passed
        // first.
        var compareVersion = versionHelper.CompareAppVersion(appVersion, updatedAppVersion);
        if (compareVersion < 0)
        {
            Log.Information("Updated AppVersion found: " + updatedAppVersion);
            Log.Information("Closing UpdaterUI");
            // Both timers are stopped so no further ticks post work after the window closes.
            checkUpdateTimer.Stop();
            checkUpdateTimer.Dispose();
            progressBarTimer.Stop();
            progressBarTimer.Dispose();
            Dispatcher.UIThread.Post(() =>
            {
                // If the view is not hosted in a Window, nothing is closed.
                if (TopLevel.GetTopLevel(this) is Window window)
                {
                    window.Close();
                }
            });
        }
    }

    private void StartCheckUpdateCompleteTimer()
    {
        checkUpdateTimer = new System.Timers.Timer(5000);
        checkUpdateTimer.Elapsed += CheckUpdateComplete;
        checkUpdateTimer.AutoReset = true;
        checkUpdateTimer.Enabled = true;

        //Gradually increase the progress bar up to 100%
        progressBarTimer = new System.Timers.Timer(5000);
        // At one point every 5 s, 100 points take about 500 s, a little longer than the
        // five-minute wait.
        progressBarTimer.Elapsed += IncreaseProgressTo100;
        progressBarTimer.AutoReset = true;
        progressBarTimer.Enabled = true;
    }

    private void IncreaseProgressTo100(object sender, ElapsedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            double value = updaterProgressBar.Value;
            value += 1;

            // The value is clamped at 100 and the timer is stopped, so it does not keep ticking.
            if (value >= 100)
            {
                value = 100;
                progressBarTimer.Stop();
                progressBarTimer.Dispose();
            }
            updaterProgressBar.Value = value;
        });
    }
}
