/*
 * Checks the shared core the utilities rely on: platform detection, running shell commands, the
 * Mac path layout, and user settings kept in a preferences plist. Tests that depend on HOME point
 * it at a temporary folder, and Dispose puts the saved value back so later tests see the real
 * home.
 */
using System.IO.Abstractions;
using Microsoft.Win32;
using Quanero.Sharable;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.Common.RegistryHelper;
using Quanero.Sharable.SettingsManager;
using Xunit;

namespace ObleZo.Utilities.Tests;

/// <summary>
/// The shared core's rules that the jobs rest on.
/// </summary>
public class CoreTests : IDisposable
{
    private readonly TestEnvironment env = new();
    private readonly string savedHome = Environment.GetEnvironmentVariable("HOME");

    [Fact]
    public void EverySystemButWindowsIsMac()
    {
        // Any system that is not Windows must report MAC, and the machine id must be non-empty.
        Assert.Equal(OperatingSystem.IsWindows() ? PLATFORM.WIN : PLATFORM.MAC, new SystemInfo().Platform);
        Assert.False(string.IsNullOrEmpty(new SystemInfo().MachineId));
    }

    [Fact]
    public void ProcessHelperReturnsExitCodeAndBothStreams()
    {
        var helper = new QuaneroProcessHelperFactory(new SystemInfo()).Create();

        // The tuple is exit code, stdout and stderr, with the trailing newlines removed.
        Assert.Equal((3, "out", "err"), helper.ExecCommand("echo out; echo err >&2; exit 3"));
        // The Mac callers hand one element holding the whole "-c ..." argument string.
        Assert.Equal((0, "a b", ""), helper.ExecProcess("/bin/bash", ["-c \"echo a b\""]));
    }

    [Fact]
    public void MacPathsFollowTheLibraryLayout()
    {
        Environment.SetEnvironmentVariable("HOME", env.Folder);
        // The path helper reads HOME, set just above, to build the user paths; the admin path
        // stays fixed.
        IPathHelper paths = new Quanero.Sharable.Common.Helper.PathHelper.Mac.PathHelper(new BuildInfo());
        var name = new BuildInfo().Name;

        Assert.Equal(Path.Join(env.Folder, "Library", "Logs", "ObleZo", name, name + ".log"), paths.LogPath);
        Assert.Equal(Path.Join(env.Folder, "Library", "Application Support", "ObleZo", ".config"), paths.ConfigPath);
        Assert.Equal("/Library/Application Support/ObleZo/.config", paths.AdminConfigPath);
    }

    [Fact]
    public void UserSettingsRoundTripThroughThePreferencesPlist()
    {
        Environment.SetEnvironmentVariable("HOME", env.Folder);
        var factory = new SettingsManagerFactory(new SystemInfo(), new Quanero.Sharable.Common.Concrete.PListHelper(new FileSystem()), new BuildInfo(), new RegistryService());
        var settings = factory.CreateUserSettingsManager();

        settings.Set(new Dictionary<string, string> { { "Workspace", "/w" } });
        settings.Set(new Dictionary<string, string> { { "UpdateEnabled", "false" } });

        Assert.Equal("/w", settings.Get("Workspace"));
        // A fresh manager reads the value back, so it was written to the plist and not only held
        // in memory.
        Assert.Equal("false", factory.CreateUserSettingsManager().Get("UpdateEnabled"));
        Assert.True(File.Exists(Path.Join(env.Folder, "Library", "Preferences", "com.vallania.fonts.plist")));
        // An unknown key gives null rather than throwing.
        Assert.Null(settings.Get("Missing"));
    }

    public void Dispose()
    {
        // Restores HOME before the folder it pointed to is removed.
        Environment.SetEnvironmentVariable("HOME", savedHome);
        env.Dispose();
    }
}
