/*
 * Sets up one environment for the whole headless Avalonia test run; the assembly attribute makes
 * BuildAvaloniaApp run before the App starts. It points HOME, TMPDIR, the socket folder and the
 * stub log into a temporary root and puts stubs/bin first on PATH. It then starts the StandIns
 * server on a free loopback port, writes the user config.json with analytics URLs on that port,
 * and lays out the Mac install through a shell script. Tests use Restart, WaitUntil and the Find,
 * Button and Click helpers, which run pending UI jobs. At process exit, CleanUp stops the server,
 * removes the laid-out install and moves any earlier install back.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObleZo.UninstallerUI;
using ObleZo.UninstallerUI.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestEnvironment))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleZo.UninstallerUI.Tests;

/// <summary>
/// One environment for the whole test run, set up before the App starts: a temporary HOME and
/// TMPDIR, stubs/bin first on PATH, the stand-in servers on a free port (the user config.json
/// points the analytics endpoints there) and the stand-in Mac install under /Applications/ObleZo.
/// An existing /Applications/ObleZo is moved aside and put back when the run ends.
/// </summary>
public static class TestEnvironment
{
    public const string InstallRoot = "/Applications/ObleZo";
    public const string InfoPlist = InstallRoot + "/Application/ObleZo.app/Contents/Info.plist";
    public const string ServicePath = InstallRoot + "/.Components/Services/CoreServices/ObleZoService";

    /// <summary>
    /// Created once when the type initialises; every other test path hangs under it, and CleanUp
    /// deletes it.
    /// </summary>
    public static readonly string Root = Directory.CreateTempSubdirectory("oblezo-manager-tests").FullName;
    public static readonly string RepoRoot = FindRepoRoot();
    public static string RecordFolder => Path.Join(Root, "record");
    public static string StandInLog => Path.Join(Root, "standins.log");
    public static string Home => Path.Join(Root, "home");
    public static string ConfigFile => Path.Join(Home, "Library", "Application Support", "ObleZo", ".config", "config.json");

    /// <summary>
    /// An existing install is moved here; the process id is part of the name, so two runs do not
    /// share one backup.
    /// </summary>
    private static readonly string backup = InstallRoot + ".tests-backup-" + Environment.ProcessId;
    private static Process standIns;
    /// <summary>
    /// Chosen in StartStandIns and written into config.json by WriteUserConfig, so the server has
    /// to be started first.
    /// </summary>
    private static int port;

    public static AppBuilder BuildAvaloniaApp()
    {
        Directory.CreateDirectory(Path.Join(Root, "tmp"));
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("TMPDIR", Path.Join(Root, "tmp"));
        Environment.SetEnvironmentVariable("QUANERO_SOCKET_DIR", Root);
        Environment.SetEnvironmentVariable("OBLEZO_STANDIN_LOG", StandInLog);
        Environment.SetEnvironmentVariable("OBLEZO_APP_SECONDS", "5");
        Environment.SetEnvironmentVariable("PATH", Path.Join(RepoRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        // Registered before anything is started or moved, so a run that fails later in setup still
        // restores the install at exit.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => CleanUp();
        // Order matters: the port must be known before config.json is written, and config.json
        // must exist before the App starts.
        StartStandIns();
        WriteUserConfig("");
        LayOutInstall();
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>The user's config.json: the locale and the stand-in analytics endpoints.</summary>
    public static void WriteUserConfig(string locale)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
        // In this $$ raw string, single braces are literal JSON and double braces insert values,
        // so both analytics URLs use the chosen port.
        File.WriteAllText(ConfigFile, $$"""
            { "Locale": "{{locale}}",
              "Analytics": { "Heap": { "Url": "http://127.0.0.1:{{port}}/heap" },
                             "Adobe": { "Url": "http://127.0.0.1:{{port}}/adobe" } } }
            """);
    }

    /// <summary>Builds the App's configuration, services and strings again from config.json.</summary>
    public static void Restart(string locale)
    {
        WriteUserConfig(locale);
        // Running the App's initialisation hook again rereads config.json, so new windows use the
        // locale just written.
        Application.Current.OnFrameworkInitializationCompleted();
    }

    public static void LayOutInstall(string version = "1.0.0")
    {
        // Moves a real install aside only once: an existing backup or the laid-out marker means
        // the current content is already the tests' own layout.
        if (Directory.Exists(InstallRoot) && !Directory.Exists(backup) && !File.Exists(Path.Join(Root, "laid-out")))
            Directory.Move(InstallRoot, backup);
        // The marker tells later calls and CleanUp that the install under InstallRoot was laid out
        // by the tests.
        File.WriteAllText(Path.Join(Root, "laid-out"), "");
        var setup = Process.Start(new ProcessStartInfo("bash", [Path.Join(RepoRoot, "stubs", "setup-mac-layout.sh"), version])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { ["MANAGER_BUILD_DIR"] = Path.Join(Root, "no-manager") }
        });
        // Only checks that the script ended within 30 seconds; its exit code is not read.
        Assert.True(setup.WaitForExit(30_000));
    }

    /// <summary>
    /// Polls every 50 ms and runs pending UI jobs between checks, so bindings and timers advance;
    /// it fails once seconds (30 by default) have passed.
    /// </summary>
    public static async Task WaitUntil(Func<bool> condition, int seconds = 30)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
    }

    public static Window Show(Control view)
    {
        // Wraps a bare view in a window so it joins a visual tree and gets laid out.
        var window = new Window { Content = new Panel { Children = { view } } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    public static IEnumerable<T> Find<T>(Visual root) where T : Visual
    {
        Dispatcher.UIThread.RunJobs();
        // Runs queued UI jobs first, then keeps only effectively visible descendants, so hidden
        // views of other steps are skipped.
        return root.GetVisualDescendants().OfType<T>().Where(x => x.IsEffectivelyVisible);
    }

    /// <summary>
    /// Single throws when no visible button, or more than one, has exactly this text.
    /// </summary>
    public static Button Button(Visual root, string content) => Find<Button>(root).Single(b => b.Content as string == content);

    /// <summary>
    /// Raises the Click routed event directly, without pointer input.
    /// </summary>
    public static void Click(Button button) => button.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));

    public static string Record(string file)
    {
        var path = Path.Join(RecordFolder, file);
        // Gives an empty string when nothing has been recorded yet, so callers can take its Length
        // before a run.
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    private static void StartStandIns()
    {
        // Port 0 lets the system pick a free port; the listener is stopped right away so StandIns
        // can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Takes the most recently written StandIns.dll among all build outputs.
        var dll = Directory.GetFiles(Path.Join(RepoRoot, "stubs", "StandIns", "bin"), "StandIns.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        standIns = Process.Start(new ProcessStartInfo("dotnet", [dll, $"--Urls=http://127.0.0.1:{port}", $"--RecordFolder={RecordFolder}", $"--UpdateFolder={Path.Join(Root, "updates")}"])
        {
            RedirectStandardOutput = true
        });
        var started = new TaskCompletionSource<bool>();
        // Read to the end, so the server never blocks on a full pipe.
        _ = Task.Run(() =>
        {
            // Keeps reading after the ready line, so the server does not block on a full output
            // pipe.
            while (standIns.StandardOutput.ReadLine() is { } line)
                if (line.StartsWith("stand-ins ready"))
                    started.TrySetResult(true);
            // If the output ends without the ready line, the result becomes false; TrySetResult
            // leaves an earlier true unchanged.
            started.TrySetResult(false);
        });
        var ready = started.Task;
        // Waits up to 60 seconds for the server to report readiness.
        Assert.True(ready.Wait(60_000) && ready.Result, "stand-ins did not start");
    }

    private static void CleanUp()
    {
        // Kill throws InvalidOperationException when the process has already exited; that case is
        // ignored.
        try { standIns?.Kill(true); } catch (InvalidOperationException) { }
        // The install is deleted only when the marker shows the tests laid it out, and only then
        // is the backup moved back into its place.
        if (File.Exists(Path.Join(Root, "laid-out")) && Directory.Exists(InstallRoot))
            Directory.Delete(InstallRoot, true);
        if (Directory.Exists(backup))
            Directory.Move(backup, InstallRoot);
        Directory.Delete(Root, true);
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs from the test output folder to the folder that holds stubs/setup-mac-layout.sh.
        while (!File.Exists(Path.Join(dir.FullName, "stubs", "setup-mac-layout.sh")))
            dir = dir.Parent;
        return dir.FullName;
    }
}
