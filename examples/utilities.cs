// Example of the library ObleZo.Utilities, joined as the updater joins it: the real
// SystemInfo, process helper, component provider, PListHelper and version helper, on the macOS
// branch. Run it after the stand-in install is laid out (README, "ObleZo.Utilities example"):
//   source stubs/setup-mac-layout.sh && dotnet run examples/utilities.cs
#:project ../ObleZo.Utilities/ObleZo.Utilities.csproj

using System.IO.Abstractions;
using ObleZo.Utilities.ApplicationLauncher;
using ObleZo.Utilities.Constant;
using Quanero.Sharable;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Concrete;

// Objects are wired by hand in dependency order: system info comes first, because the process
// helper, the version helper and the launcher all take it.
var buildInfo = new BuildInfo();
var systemInfo = new SystemInfo();
var fileSystem = new FileSystem();
var processHelper = new QuaneroProcessHelperFactory(systemInfo).Create();
var pListHelper = new ObleZo.Utilities.PListHelper(fileSystem, processHelper);
var versionHelper = new ObleZo.Utilities.VersionHelper.Factory(systemInfo, buildInfo).Create();
// Two PListHelper classes are used: the Quanero one feeds the component provider, and the ObleZo
// one serves the launcher and the calls below.
var components = new ApplicationComponentProviderFactory(buildInfo, new Quanero.Sharable.Common.Concrete.PListHelper(fileSystem))
    .Create(systemInfo.Platform);
var launcher = new ApplicationLauncherFactory(systemInfo, processHelper, components, pListHelper, versionHelper,
    fileSystem, new SysUserInfoFactory(systemInfo, processHelper).Create()).Create();
// The printed full type name shows which launcher the factory returned.
Console.WriteLine($"Platform {systemInfo.Platform}, launcher {launcher.GetType().FullName}");

launcher.LaunchMainApplication(["--launch"]);
// The path printed is read back from the component provider for UPDATE_INSTALLER, not taken from
// the launch call itself.
Console.WriteLine($"LaunchMainApplication(--launch): opened {components.GetComponentInfo(ApplicationComponent.UPDATE_INSTALLER).Path}");

launcher.LaunchHls(["--start"]);
Console.WriteLine($"LaunchHls(--start): ran {components.GetComponentInfo(ApplicationComponent.HEALTH_LISTENER).Path}");

// Launches MS, then prints its launch agent entry with line ends turned into spaces and tabs
// removed, so each result fits on one line.
void LaunchMS(string call, bool hardRestart)
{
    launcher.LaunchMS([], hardRestart);
    var info = pListHelper.GetLaunchAgentInfo(Plists.MS_PLIST_LABEL);
    Console.WriteLine($"{call}: {Plists.MS_PLIST_LABEL} {info.ReplaceLineEndings(" ").Replace("\t", "")}");
}
// Three calls show a first start, a repeat while the agent runs, and a hard restart; compare the
// printed agent info between them.
LaunchMS("LaunchMS()", false);
LaunchMS("LaunchMS() again, left running", false);
LaunchMS("LaunchMS(hardRestart: true)", true);

// Read opens the same file just written, so it prints the value that was saved; the file stays in
// the temp folder afterwards.
var plist = Path.Join(Path.GetTempPath(), "oblezo-example.plist");
pListHelper.Save(new Dictionary<string, string> { { "UpdateCheck", "true" } }, plist);
Console.WriteLine($"PListHelper.Save(UpdateCheck=true, {plist}), Read(UpdateCheck): {pListHelper.Read("UpdateCheck", plist)}");

// The lower version is passed first, so the printed number shows how CompareAppVersion reports a
// first argument that is older.
Console.WriteLine($"VersionHelper.CompareAppVersion(2.5.17.110, 2.6.0.5): {versionHelper.CompareAppVersion("2.5.17.110", "2.6.0.5")}");
Console.WriteLine($"VersionHelper.GetCurrentAppVersion(): {versionHelper.GetCurrentAppVersion()}");
