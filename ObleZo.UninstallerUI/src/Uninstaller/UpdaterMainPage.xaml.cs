/*
 * Shows an update-in-progress page that waits for a newer app version to appear and then quits the
 * app. The constructor records the current version and start time, binds the view model, and
 * starts two five-second timers. One timer polls the installed version and shows a localized
 * warning after five minutes; the other nudges the progress bar forward.
 */
using System;
using System.Threading;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Quanero.Sharable;
using Quanero.Sharable.Common.Interface;
using Serilog;
using Uninstaller.GARRALORUtilities;
using Uninstaller.GARRALORUtilities.VersionHelper;
using Uninstaller.ViewModels.Updater;

namespace Uninstaller
{
	public partial class UpdaterMainPage : ContentPage
	{
		private const double UpdateWaitTimeInMin = 5;
		private readonly IVersionHelper versionHelper;
		/// <summary>
		/// Read once at construction; each poll compares the live version against this baseline.
		/// </summary>
		private string appVersion;
		private Timer checkUpdateTimer;
		private UpdateViewModel updateViewModel = new UpdateViewModel();
		private Timer progressBarTimer;
		private DateTime updateStartTime;
		private ISystemInfo systemInfo;

		private IAppInfoFetcher appInfoFetcher;
		public UpdaterMainPage()
		{
            this.systemInfo = new Quanero.Sharable.SystemInfo();
            this.appInfoFetcher = new AppInfoFetcher();
			versionHelper = new VersionHelper.Factory(this.systemInfo, this.appInfoFetcher).Create();
			appVersion = versionHelper.GetCurrentAppVersion();
			updateStartTime = DateTime.Now;
			BindingContext = updateViewModel;
			InitializeComponent();
			// Runs last so the first, immediate poll finds versionHelper, appVersion and the bound
			// view model already set.
			StartCheckUpdateCompleteTimer();
		}

		private void CheckUpdateComplete(object state)
		{
			// Past five minutes the warning is shown, and polling goes on so a late update still
			// closes the page.
			bool isTimeElapsed = (DateTime.Now - updateStartTime).TotalMinutes > UpdateWaitTimeInMin;
			if (isTimeElapsed)
			{
				updateViewModel.UpdateStatusText = LocalizationHelper.Localization.GetValueByKey("Update Taking Longer Than Expected Please Wait or Exit.");
			}
			Log.Information("CurrentAppVersion: " + versionHelper.GetCurrentAppVersion());
			var curAppVersion = versionHelper.GetCurrentAppVersion();
			// A negative result means the baseline ranks below the installed version (for example,
			// 1.2 against 1.3), so the update has landed and the page quits the app.
			if (versionHelper.CompareAppVersion(appVersion, curAppVersion) < 0)
			{
				checkUpdateTimer.Dispose();
				Microsoft.Maui.Controls.Application.Current.Quit();
			}
		}

		private void StartCheckUpdateCompleteTimer()
		{
			// Both timers fire immediately and then every five seconds.
			checkUpdateTimer = new Timer(CheckUpdateComplete, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
			progressBarTimer = new Timer(IncreaseProgressTo100, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
		}

		private async void IncreaseProgressTo100(object state)
		{
			var toProgress = updaterProgressBar.Progress;
			// At 0.01 per tick, an empty bar fills after 100 ticks, about 500 seconds, past the
			// five-minute warning.
			toProgress += 0.01;
			uint animationDuration = 1;
			await updaterProgressBar.ProgressTo(toProgress, animationDuration, Easing.Linear);
		}
	}
}
