/*
 * Drives a macOS uninstaller page whose progress bar and view-model flags track the uninstall.
 * When the constructor flag is set, it starts the UI step and the uninstall step without awaiting
 * either. The UI step sets the service path and moves the progress bar forward. The uninstall step
 * runs that service with "--uninstaller" under an administrator prompt on a background thread.
 * Exit code 0 finishes the bar and shows the success page; any other code turns the button into a
 * retry. The uninstall button opens a feedback page, and cancel quits the app.
 */
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Interface;
using System.Diagnostics;
using Uninstaller.GARRALORUtilities;

namespace Uninstaller
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Set as the BindingContext, so its IsUninstallStarted, IsUninstalling and
        /// IsUninstallFailed flags are what the XAML reacts to.
        /// </summary>
        ViewModels.Uninstaller.UninstallerViewModel uninstallerViewModel = new ViewModels.Uninstaller.UninstallerViewModel();
        private int exitcode;
        private IQuaneroProcessHelper processHelper = new QuaneroProcessHelperFactory(new Quanero.Sharable.SystemInfo()).Create();
        private IAppInfoFetcher appInfoFetcher = new AppInfoFetcher();
        private string? serviceAppPath;

        public MainPage(bool startUninstallation = false)
        {
            BindingContext = uninstallerViewModel;
            InitializeComponent();
            // StartShowingUi assigns serviceAppPath before its first await, so calling it first sets
            // the path before StartUninstallation reads it.
            if (startUninstallation)
            {
                StartShowingUi();
                StartUninstallation();
            }
        }

        private async Task StartUninstallation()
        {
            Serilog.Log.Information("StartUninstallation started");

            uninstallerViewModel.IsUninstallStarted = false;
            uninstallerViewModel.IsUninstalling = true;
            uninstallerViewModel.IsUninstallFailed = false;

            // Task.Run keeps the blocking WaitForExit off the UI thread. The code after the await
            // then updates the view model and navigates.
            exitcode = await Task.Run(() => ExecuteCommandWithAdmin(serviceAppPath));

            if (exitcode == 0)
            {
                // success
                await IncreaseProgress(1);

                await Navigation.PushModalAsync(new UninstallSuccessPage());
            }
            else
            {
                // show retry
                uninstallerViewModel.IsUninstallFailed = true;
                uninstallerViewModel.IsUninstalling = false;
                // The button keeps its click handler, so a retry still goes through
                // OnUninstallClicked.
                UninstallBtn.Text = LocalizationHelper.Localization.GetValueByKey("Retry");
            }
        }

        private async Task StartShowingUi()
        {
            Serilog.Log.Information("StartShowingUi started");
            // Fetch info for service
            serviceAppPath = "/Applications/Vallania Fonts/.Components/Services/CoreServices/ObleZoService";

            await IncreaseProgress(0.2);
        }

        /// <summary>
        /// Declared async void because it is an event handler. It shows a feedback page instead of
        /// starting the uninstall itself.
        /// </summary>
        private async void OnUninstallClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new Views.FeedbackPage());
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            Application.Current?.Quit();
        }

        /// <summary>
        /// The path sits in single quotes inside the shell command, so spaces in it stay one word.
        /// The output redirect comes before the "--uninstaller" argument.
        /// </summary>
        public int ExecuteCommandWithAdmin(string path)
        {
            // Escape double quotes in the command

            var shellScript = $"do shell script \"'{path}' 2>&1 --uninstaller\" with administrator privileges with prompt \"Vallania Fonts Uninstaller Wants to Make Change\"";
            using Process process = new Process();
            process.StartInfo.FileName = "/usr/bin/osascript"; // Use osascript to run the script with admin privileges
            // Each double quote in the AppleScript becomes \" so the whole script reaches
            // osascript as the single -e argument.
            process.StartInfo.Arguments = $"-e \"{shellScript.Replace("\"", "\\\"")}\"";
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.Start();
            // Both pipes are drained while waiting, so a child that writes much never blocks on
            // a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();

            // Get the exit code of the command
            exitcode = process.ExitCode;

            return exitcode;
        }

        /// <summary>
        /// Runs the service through the process helper without an elevation prompt. Its output
        /// strings are dropped, and only the exit code is logged and returned.
        /// </summary>
        private int run(string serviceAppPath)
        {
            Serilog.Log.Information("Inside run");

            // Use Process to execute a command
            (int exitCode, string stdOutput, string errOutput) = processHelper.ExecProcess(serviceAppPath, new List<string>() { "--uninstaller" });

            Serilog.Log.Information($"exit code is {exitCode}");

            return exitCode;
        }

        private async Task IncreaseProgress(double increment)
        {
            Serilog.Log.Information("Inside IncreaseProgress");
            double newValue = myProgressBar.Progress;
            // Each step animates linearly over 500 ms from the bar's current value.
            uint animationDuration = 500;

            newValue += increment;
            await myProgressBar.ProgressTo(newValue, animationDuration, Easing.Linear);
        }
    }
}
