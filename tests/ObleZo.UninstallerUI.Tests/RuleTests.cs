/*
 * Checks, one at a time, the rules the uninstaller's jobs depend on. These are how the context
 * provider picks a mode from its arguments, that the Windows handler logs the updater URL whole,
 * how the locale falls back, and how an admin config.json turns analytics off. The locale theory
 * uses TestEnvironment.Restart and puts English back at its end; the admin theory reads
 * configuration from its own temporary folders through TempPaths.
 */
using System.Globalization;
using Avalonia.Headless.XUnit;
using ObleZo.UninstallerUI.Enums;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;
using ObleZo.UninstallerUI.GARRALORUtilities.GARRALORContextProvider;
using ObleZo.UninstallerUI.GARRALORUtilities.LocalizationHelper;
using ObleZo.UninstallerUI.Platforms.Windows;
using Quanero.Sharable;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Interface;
using Serilog;
using Xunit;

namespace ObleZo.UninstallerUI.Tests;

/// <summary>
/// The rules the jobs rest on: the mode switch, the locale fallback and the admin switches.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// The rows show that the first recognised switch wins and is matched regardless of case
    /// ("--Updater"); an unknown switch, or none at all, gives UNINSTALLER, and the dll path and
    /// --url are passed over.
    /// </summary>
    [Theory]
    [InlineData(UninstallerUI.Enums.ApplicationMode.UNINSTALLER)]
    [InlineData(UninstallerUI.Enums.ApplicationMode.UPDATER, "/app/ObleZo Manager.dll", "--url=x", "--Updater")]
    [InlineData(UninstallerUI.Enums.ApplicationMode.LAUNCH, "--launch", "--updater")]
    [InlineData(UninstallerUI.Enums.ApplicationMode.UNINSTALLER, "--uninstaller", "--launch")]
    [InlineData(UninstallerUI.Enums.ApplicationMode.UNINSTALLER, "--something")]
    public void ModeIsTheFirstKnownSwitchElseUninstaller(ApplicationMode expected, params string[] args)
    {
        Assert.Equal(expected, new GARRALORContextProvider(args).Mode);
    }

    [Fact]
    public void WindowsUpdaterKeepsTheWholePackageUrl()
    {
        var logFile = Path.Join(Path.GetTempPath(), $"windows-handler-{Environment.ProcessId}.log");
        // The global logger is swapped for a file logger only for the call and put back before the
        // file is read; disposing the logger flushes it.
        var previous = Log.Logger;
        using (var logger = new LoggerConfiguration().WriteTo.File(logFile).CreateLogger())
        {
            Log.Logger = logger;
            // The URL holds ? and &, which must reach the log without anything cut off after them.
            new WindowsAppHandler().ProcessCommandLineArgs(["--updater", "--url=http://localhost/p.appinstaller?a=1&b=2"]);
            Log.Logger = previous;
        }
        Assert.Contains("Updater mode detected with URL: http://localhost/p.appinstaller?a=1&b=2", File.ReadAllText(logFile));
        File.Delete(logFile);
    }

    /// <summary>
    /// Rows: nothing configured with fr-FR gives French; nothing configured with it-IT gives
    /// English; configured pt beats the system language; an unknown configured xx gives English,
    /// not the system language.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("", "fr-FR", "Annuler")]
    [InlineData("", "it-IT", "Cancel")]
    [InlineData("pt", "de-DE", "Cancelar")]
    [InlineData("xx", "de-DE", "Cancel")]
    public void LocaleComesFromConfigElseTheSystemLanguageElseEnglish(string configured, string system, string cancel)
    {
        // Set before Restart so the rebuilt App reads this culture as the system language.
        CultureInfo.CurrentCulture = new CultureInfo(system);
        TestEnvironment.Restart(configured);
        Assert.Equal(cancel, Localization.GetValueByKey("Cancel"));
        TestEnvironment.Restart("EN");
    }

    /// <summary>
    /// Puts every path the configuration helper asks for under root; the admin file is then
    /// root/admin/config.json.
    /// </summary>
    private class TempPaths(string root) : IPathHelper
    {
        public string LogPath => Path.Join(root, "log", "manager.log");
        public string ApplicationDataPath => root;
        public string ConfigPath => Path.Join(root, "user");
        public string TempPath => root;
        public string AdminConfigPath => Path.Join(root, "admin");
    }

    /// <summary>
    /// Rows: no admin file leaves both on; Heap false turns only that one off; All false turns both
    /// off even with Adobe true; RemoteTracking All false turns both off; a file that is not JSON
    /// leaves both on.
    /// </summary>
    [Theory]
    [InlineData(null, true, true)]
    [InlineData("""{ "RemoteTracking": { "Analytics": { "Heap": false } } }""", false, true)]
    [InlineData("""{ "RemoteTracking": { "Analytics": { "All": false, "Adobe": true } } }""", false, false)]
    [InlineData("""{ "RemoteTracking": { "All": false } }""", false, false)]
    [InlineData("not json", true, true)]
    public void AdminConfigSwitchesAnalyticsOff(string adminConfig, bool heap, bool adobe)
    {
        var root = Directory.CreateTempSubdirectory("oblezo-admin").FullName;
        try
        {
            Directory.CreateDirectory(Path.Join(root, "admin"));
            if (adminConfig != null)
                File.WriteAllText(Path.Join(root, "admin", "config.json"), adminConfig);
            var config = new ConfigurationHelper(new BuildInfo(), new TempPaths(root), new SystemInfo()).GetConfig();
            var options = new AppConfigManager(config).GetAnalyticsConfigOptions();
            Assert.Equal(heap, options.Heap.IsEnabled);
            Assert.Equal(adobe, options.Adobe.IsEnabled);
            // The app id stays oblezo-manager whatever the admin file says.
            Assert.Equal("oblezo-manager", options.Heap.AppId);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
