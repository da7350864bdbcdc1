/*
 * Drives the uninstaller UI end to end in a headless Avalonia session. Each job test creates the
 * real MainWindow or a single view, clicks its buttons through the TestEnvironment helpers, and
 * checks the visible texts. It also checks the records the stub analytics server wrote, the shared
 * stub log and the laid-out Mac install. Restart rewrites the user config with a locale and
 * reinitialises the App before a window is made, so strings and fonts follow that locale. The
 * single-instance test instead launches the built Manager executable as a second process while
 * this process holds the instance lock.
 */
using System.Diagnostics;
using System.IO.Abstractions;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using ObleZo.UninstallerUI.GARRALORUtilities.SingleInstanceChecker;
using ObleZo.UninstallerUI.Views;
using Quanero.Sharable;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Serilog;
using Xunit;
using static ObleZo.UninstallerUI.Tests.TestEnvironment;

namespace ObleZo.UninstallerUI.Tests;

/// <summary>
/// The program's jobs, each through the program's own views as MainWindow joins them.
/// </summary>
public class ManagerJobTests
{
    /// <summary>
    /// Gives every manager made by NewInstanceManager identical build info, so their lock checks
    /// are made from the same values.
    /// </summary>
    private class ManagerBuildInfo : IBuildInfo
    {
        public string Version => "1.0.0.0";
        public string ApplicationName => "ObleZo";
        public string Name => "ObleZo Manager";
        public string InstallLocation => AppContext.BaseDirectory;
        public BUILD_ENVIRONMENT Environment => BUILD_ENVIRONMENT.PRODUCTION;
    }

    /// <summary>
    /// Builds a new manager on each call, so the checks below look at the lock from outside the
    /// manager that holds it.
    /// </summary>
    private static ISingleInstanceManager NewInstanceManager() =>
        new SingleInstanceManagerFactory(new SystemInfo(), new FileSystem(), new ManagerBuildInfo(), new LoggerConfiguration().CreateLogger()).Create();

    [AvaloniaFact]
    public void SecondStartExitsAtOnceWhileOneRuns()
    {
        var running = NewInstanceManager();
        running.StartManagingSingleInstance(InstanceScope.USER);
        try
        {
            // Starts the built executable next to the test assembly in uninstaller mode while
            // running holds the user-scope lock; it is expected to print the message and exit with
            // code 0.
            var second = Process.Start(new ProcessStartInfo(Path.Join(AppContext.BaseDirectory, "ObleZo Manager"), "--uninstaller")
            {
                RedirectStandardOutput = true
            });
            // Reading starts before the wait, so a full stdout pipe cannot stall the child.
            var output = second.StandardOutput.ReadToEndAsync();
            var ended = second.WaitForExit(30_000);
            // A child still alive after 30 seconds is killed with its process tree before the
            // assertion fails.
            if (!ended)
                second.Kill(true);
            Assert.True(ended);
            Assert.Equal(0, second.ExitCode);
            Assert.Contains("Another instance is already running", output.Result);
            // A fresh manager sees the instance that running still holds.
            Assert.True(NewInstanceManager().CheckIfOtherInstanceRunning(InstanceScope.USER));
        }
        finally
        {
            // Inside finally, so the lock is released even when an assertion above fails.
            running.StopManagingSingleInstance();
        }

        // Once the first ends, the next start may run.
        var next = NewInstanceManager();
        Assert.False(next.CheckIfOtherInstanceRunning(InstanceScope.USER));
        next.StartManagingSingleInstance(InstanceScope.USER);
        // While next holds the lock, a second start from another manager throws
        // ApplicationException.
        Assert.Throws<ApplicationException>(() => NewInstanceManager().StartManagingSingleInstance(InstanceScope.USER));
        next.StopManagingSingleInstance();
    }

    [AvaloniaFact]
    public void ConfirmationShowsQuestionAndCancelCloses()
    {
        Restart("EN");
        var window = new MainWindow();
        window.Show();
        var texts = Find<TextBlock>(window).Select(t => t.Text).ToList();
        Assert.Contains("Are you sure you want to Uninstall ObleZo?", texts);
        Assert.Contains("Note: You'll lose all your synced and downloaded fonts.", texts);
        // Exactly one image is effectively visible on the confirmation view.
        Assert.Single(Find<Image>(window));

        Click(Button(window, "Cancel"));
        // Cancel hides the window rather than leaving it visible.
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public void YesUninstallShowsTheReasonsAndOtherWithItsTextBox()
    {
        Restart("EN");
        var window = new MainWindow();
        window.Show();
        Click(Button(window, "Yes uninstall"));

        var feedback = Find<FeedbackView>(window).Single();
        // Eight reason boxes are visible, and the text box appears only once ShowSuggestionBox is
        // ticked.
        Assert.Equal(8, Find<CheckBox>(feedback).Count());
        Assert.Contains("It isn't easy to import fonts", Find<TextBlock>(feedback).Select(t => t.Text));
        Assert.Empty(Find<TextBox>(feedback));
        // Setting IsChecked directly is enough to show the text box; no click is needed.
        Find<CheckBox>(feedback).Single(c => c.Name == "ShowSuggestionBox").IsChecked = true;
        Assert.Single(Find<TextBox>(feedback));

        Click(Button(window, "Cancel"));
        Assert.False(window.IsVisible);
    }

    /// <summary>Confirms, ticks the reasons given, types the text and presses Uninstall.</summary>
    private static async Task<Window> Uninstall(string serviceExitCode, int[] reasons, string otherText)
    {
        // Each call resets the locale and lays out a fresh install, so earlier tests' uninstalls
        // do not affect it.
        Restart("EN");
        LayOutInstall();
        // The tests below expect "0" to end in the success view and "3" in the failure view with
        // Retry.
        Environment.SetEnvironmentVariable("OBLEZO_SERVICE_EXIT_CODE", serviceExitCode);
        var window = new MainWindow();
        window.Show();
        Click(Button(window, "Yes uninstall"));
        // The reason numbers are indexes among all visible check boxes of the window in
        // visual-tree order; for example, [1, 3] ticks the second and fourth.
        var boxes = Find<CheckBox>(window).ToList();
        foreach (var reason in reasons)
            boxes[reason].IsChecked = true;
        if (otherText != null)
        {
            boxes.Single(c => c.Name == "ShowSuggestionBox").IsChecked = true;
            Find<TextBox>(window).Single().Text = otherText;
        }
        // Returns at once after the click; callers wait for the result view themselves.
        Click(Button(window, "Uninstall"));
        return window;
    }

    [AvaloniaFact]
    public async Task UninstallSendsTheFeedbackRunsTheServiceAndShowsSuccess()
    {
        var window = await Uninstall("0", [1, 3], "Too slow for me");
        await WaitUntil(() => Find<UninstallSuccessView>(window).Any());

        // The record files are shared by all tests, so the last line that carries this run's typed
        // text is taken as the event this run sent.
        var heap = Record("heap.jsonl").Split('\n').Last(l => l.Contains("Too slow for me"));
        // Reasons 1 and 3 arrive as their English texts joined by a comma with no space.
        Assert.Contains("\"userJustification\": \"There are issues with syncing and activation,The app is not user-friendly\"", heap);
        Assert.Contains("\"event\": \"UninstallObleZo\"", heap);
        var adobe = Record("adobe.jsonl").Split('\n').Last(l => l.Contains("Too slow for me"));
        Assert.Contains("\"mtUninstallationFinish\"", adobe);
        // The stub log records the service call with its exit code.
        Assert.Contains("ObleZoService --uninstaller (exit 0)", File.ReadAllText(StandInLog));
        // MacUninstaller removed the main app and the components.
        Assert.False(Directory.Exists(InstallRoot + "/Application/ObleZo.app"));
        Assert.False(Directory.Exists(InstallRoot + "/.Components"));
        Assert.Contains("ObleZo has been uninstalled successfully.", Find<TextBlock>(window).Select(t => t.Text));

        Click(Button(window, "Close"));
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public async Task FailingServiceShowsTheFailureAndRetry()
    {
        // The record length is taken before the run, so only text written by this run is searched
        // below.
        var before = Record("heap.jsonl").Length;
        var window = await Uninstall("3", [], null);
        await WaitUntil(() => Find<Button>(window).Any(b => b.Content as string == "Retry"));

        // With no reason ticked and no other text, both justifications are sent as N/A.
        Assert.Contains("\"userJustification\": \"N/A\",         \"otherJustification\": \"N/A\"", Record("heap.jsonl")[before..]);
        Assert.Contains("Oops! We couldn't uninstall Oblezo.", Find<TextBlock>(window).Select(t => t.Text));
        // The service file is still in place after the failed run.
        Assert.True(File.Exists(ServicePath));
        Assert.Single(Find<Button>(window), b => b.Content as string == "Cancel");
        window.Close();
    }

    [AvaloniaFact]
    public async Task UpdaterShowsProgressAndClosesWhenTheInstalledVersionRises()
    {
        Restart("EN");
        // Installs version 1.0.0, which the updater view keeps polling.
        LayOutInstall("1.0.0");
        var view = new UpdaterView();
        var window = Show(view);
        Assert.Contains("Updating ObleZo.", Find<TextBlock>(window).Select(t => t.Text));
        var bar = Find<ProgressBar>(window).Single();

        // The bar must move above zero within 20 seconds while the window stays open.
        await WaitUntil(() => bar.Value > 0, 20);
        Assert.True(window.IsVisible);
        // Past five minutes the notice shows, and the version is still polled.
        typeof(UpdaterView).GetField("updateStartTime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(view, DateTime.Now.AddMinutes(-6));
        // With the start time moved six minutes back, the long-wait notice must appear while the
        // window is still open.
        await WaitUntil(() => Find<TextBlock>(window).Any(t => t.Text == "Update Taking Longer Than Expected Please Wait or Exit."), 20);
        // Raising the installed version to 1.1.0 is what lets the window close.
        LayOutInstall("1.1.0");
        await WaitUntil(() => !window.IsVisible, 20);
    }

    [AvaloniaFact]
    public async Task LaunchShowsTheTextStartsTheMainAppAndCloses()
    {
        Restart("EN");
        LayOutInstall();
        var window = Show(new LaunchView());
        Assert.Contains("Update Successful Launching App....", Find<TextBlock>(window).Select(t => t.Text));

        await WaitUntil(() => !window.IsVisible);
        // The window closes first; the main app's start shows up only later, through the line it
        // writes to the shared stub log.
        await WaitUntil(() => File.Exists(StandInLog) && File.ReadAllText(StandInLog).Contains("ObleZo started"));
    }

    [AvaloniaFact]
    public void LocaleFromConfigPicksStringsAndFontAndLogsGoToTheLogPath()
    {
        // With DE configured, both the question and the button come from the German strings.
        Restart("DE");
        var window = new MainWindow();
        window.Show();
        Assert.Contains("Möchten Sie ObleZo wirklich deinstallieren?", Find<TextBlock>(window).Select(t => t.Text));
        Assert.NotNull(Button(window, "Ja, deinstallieren"));
        window.Close();

        Restart("JA");
        // With JA configured, the App's CurrentFontFamily resource is the TazuganeMT resource, and
        // the first text block renders with it.
        var app = Avalonia.Application.Current;
        app.TryGetResource("TazuganeMT", null, out var tazugane);
        Assert.Equal(tazugane, app.Resources["CurrentFontFamily"]);
        window = new MainWindow();
        window.Show();
        var question = Find<TextBlock>(window).First();
        Assert.Equal("ObleZo をアンインストールしてもよろしいですか？", question.Text);
        Assert.Equal("TazuganeMT", ((FontFamily)tazugane).FamilyNames[0]);
        Assert.Equal(tazugane, question.FontFamily);
        window.Close();

        // Flushes Serilog so the log files are complete before they are read; they lie under the
        // temporary HOME set by TestEnvironment.
        Log.CloseAndFlush();
        var logFolder = Path.Join(Home, "Library", "Logs", "ObleZo");
        Assert.Contains(Directory.GetFiles(logFolder, "*.log", SearchOption.AllDirectories),
                        f => File.ReadAllText(f).Contains("ObleZo Uninstaller started"));
    }
}
