/*
 * Builds the Mac application launcher through its factories, with a component provider that puts
 * every component in a temporary folder and a launchctl state folder set through the environment.
 * Launches are checked through small shell programs that write their arguments to a record file,
 * which the test polls for. The monitor service test walks one launch agent through missing, not
 * loaded, running, hard-restarted and loaded-but-stopped states by editing the job file that holds
 * launchctl's state.
 */
using System.IO.Abstractions;
using ObleZo.Utilities.ApplicationLauncher;
using ObleZo.Utilities.Constant;
using Quanero.Sharable;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Concrete;
using Xunit;

namespace ObleZo.Utilities.Tests;

/// <summary>
/// The Mac application launcher, joined as the updater joins it, with the launchctl and open stand-ins.
/// </summary>
public class ApplicationLauncherTests : IDisposable
{
    private readonly TestEnvironment env = new();
    /// <summary>
    /// The plist lives in the machine-wide LaunchAgents folder, not the test folder, so the test
    /// saves and restores it.
    /// </summary>
    private readonly string msPlist = Path.Join("/Library/LaunchAgents", Plists.MS_PLIST_FILE_NAME);
    private readonly string stateDir;
    private readonly IApplicationLauncher launcher;

    public ApplicationLauncherTests()
    {
        stateDir = Path.Join(env.Folder, "launchctl");
        // Set before the launcher is built, so every launchctl call in these tests keeps its state
        // under the test folder.
        Environment.SetEnvironmentVariable("LAUNCHCTL_STATE_DIR", stateDir);
        var systemInfo = new SystemInfo();
        var processHelper = new QuaneroProcessHelperFactory(systemInfo).Create();
        var fileSystem = new FileSystem();
        launcher = new ApplicationLauncherFactory(systemInfo, processHelper, new Components(env.Folder),
            new PListHelper(fileSystem, processHelper), new VersionHelper.Mac(), fileSystem,
            new SysUserInfoFactory(systemInfo, processHelper).Create()).Create();
    }

    [Fact]
    public void MainApplicationIsOpenedAsNewInstanceWithItsArguments()
    {
        var record = MakeRecordingProgram("Updater.app/Contents/MacOS/Updater");

        // One argument contains a space. The single | in the record shows it arrived as one
        // argument.
        launcher.LaunchMainApplication(["--updater", "--url=a b"]);

        Assert.Equal("--updater|--url=a b", WaitForRecord(record));
    }

    [Fact]
    public void HealthListenerIsRun()
    {
        var record = MakeRecordingProgram("hls");

        launcher.LaunchHls(["--start"]);

        Assert.Equal("--start", WaitForRecord(record));
    }

    [Fact]
    public void MonitorServiceLoadRules()
    {
        var saved = File.Exists(msPlist) ? File.ReadAllText(msPlist) : null;
        try
        {
            if (saved != null) File.Delete(msPlist);
            // Without the plist the launcher throws instead of loading anything.
            Assert.Throws<FileNotFoundException>(() => launcher.LaunchMS([]));

            Directory.CreateDirectory("/Library/LaunchAgents");
            File.WriteAllText(msPlist, TestEnvironment.Plist(("Label", Plists.MS_PLIST_LABEL)));
            // Job state lives under gui, then the numeric user id from id -u, then the label.
            var job = Path.Join(stateDir, "gui", UserId(), Plists.MS_PLIST_LABEL);

            // Not loaded: loaded.
            launcher.LaunchMS([]);
            Assert.Contains("state = running", File.ReadAllText(job));

            // Running: left alone (a second bootstrap would fail).
            File.AppendAllText(job, "marker\n");
            launcher.LaunchMS([]);
            // The marker survives, which shows the running job was not reloaded.
            Assert.Contains("marker", File.ReadAllText(job));

            // Running, hard restart: unloaded and loaded again.
            launcher.LaunchMS([], hardRestart: true);
            // A reload rewrites the job file, so the marker is gone.
            Assert.DoesNotContain("marker", File.ReadAllText(job));

            // Loaded but not running: reloaded.
            File.WriteAllText(job, $"path = {msPlist}\nstate = not running\n");
            launcher.LaunchMS([]);
            Assert.Contains("state = running", File.ReadAllText(job));
        }
        finally
        {
            // Puts back whatever plist was there before, or removes the one the test made.
            if (saved == null) File.Delete(msPlist); else File.WriteAllText(msPlist, saved);
        }
    }

    public void Dispose() => env.Dispose();

    private static string UserId() => new QuaneroProcessHelper(Quanero.Sharable.Common.Enums.PLATFORM.MAC).ExecCommand("id -u").stdOut;

    /// <summary>A program at the component's path that writes its arguments, joined by |, to a file.</summary>
    private string MakeRecordingProgram(string relativePath)
    {
        var record = Path.Join(env.Folder, "record.txt");
        // Writing to a .tmp file and then renaming it makes the record appear whole, so
        // WaitForRecord never reads a partial line.
        var program = env.Write(relativePath, $"#!/bin/bash\nIFS='|'; echo \"$*\" > '{record}.tmp' && mv '{record}.tmp' '{record}'\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return record;
    }

    private static string WaitForRecord(string record)
    {
        // Polls up to 100 times at 50 ms, about five seconds, then reads anyway, which throws if
        // the program never ran.
        for (var i = 0; i < 100 && !File.Exists(record); i++)
            Thread.Sleep(50);
        return File.ReadAllText(record).Trim();
    }

    /// <summary>The test's own install layout: the components sit in the test folder.</summary>
    private sealed class Components(string folder) : IApplicationComponentProvider
    {
        /// <summary>
        /// Only the update installer gets its own path. Every other component maps to hls, which
        /// the health listener test relies on.
        /// </summary>
        public ComponentInfo GetComponentInfo(ApplicationComponent component) => component switch
        {
            ApplicationComponent.UPDATE_INSTALLER => new ComponentInfo { Path = Path.Join(folder, "Updater.app"), ProcessName = "Updater" },
            _ => new ComponentInfo { Path = Path.Join(folder, "hls"), ProcessName = "hls" },
        };
    }
}
