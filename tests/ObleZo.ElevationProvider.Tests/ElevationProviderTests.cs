/*
 * Exercises the elevation service's gRPC jobs end to end. Each test starts the service with
 * ServiceRun.Start, whose optional callback lays out files first, such as a stale socket or plugin
 * sources, and then talks to it over run.Channel. Requests carry an access token obtained from the
 * authentication service, and calls with a bad token must fail with the same code a wrong secret
 * gets. Tests that touch fixed Mac paths save what was there and note which parent folders were
 * missing, then restore both in finally.
 */
using System.Diagnostics;
using GrpcServices;
using MFEPGrpcServices;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Quanero.GrpcServer.Interface;
using ObleZo.Utilities;
using Plugin = Quanero.Plugin.Core.Plugin;

namespace ObleZo.ElevationProvider.Tests;

/// <summary>The service's jobs, each through the running service's gRPC server on its Unix socket.</summary>
public class ElevationProviderTests
{
    [Fact]
    public async Task Start_EndsTheElevationClient_ServesOnASocketOpenToAll_ReplacingAStaleSocketFile()
    {
        Process client = null;
        // The callback writes junk at the socket path and launches a long-running process whose
        // file name matches the elevation client's; starting the service must end that process
        // within ServiceRun.Wait.
        await using var run = await ServiceRun.Start(r =>
        {
            File.WriteAllText(r.Socket, "stale");
            var fakeClient = Path.Join(r.Folder, "ObleZoElevationClient");
            // Copying /usr/bin/sleep gives a real process carrying the client's name, and its
            // 60-second sleep outlasts the wait.
            File.Copy("/usr/bin/sleep", fakeClient);
            client = Process.Start(fakeClient, "60");
        });

        var ended = client.WaitForExit(ServiceRun.Wait);
        // Killing the process on failure keeps a stray sleep from outliving the test run.
        if (!ended) client.Kill();
        Assert.True(ended, "the elevation client still runs");

        var mode = File.GetUnixFileMode(run.Socket);
        // Both the other-read and the other-write bits must be set, which is what makes the socket
        // open to all users; the mode is printed when the check fails.
        Assert.True(mode.HasFlag(UnixFileMode.OtherRead | UnixFileMode.OtherWrite), mode.ToString());
        // A ping proves the server answers on the new socket: "hi" must come back as "Pong hi".
        Assert.Equal("Pong hi", (await new PingPong.PingPongClient(run.Channel).PingAsync(new PingRequest { Message = "hi" }, deadline: ServiceRun.Deadline())).Message);
    }

    [Fact]
    public async Task Authentication_GivesATokenForTheSecret_AndCallsWithoutAValidTokenAreRefused()
    {
        await using var run = await ServiceRun.Start();
        var authentication = new Authentication.AuthenticationClient(run.Channel);
        var elevation = new Elevation.ElevationClient(run.Channel);

        // A wrong secret gets error code 10 and an empty token in a normal reply, not a gRPC
        // exception.
        var wrongSecret = await authentication.AuthenticateAsync(new AuthenticationRequest { SecretKey = "guess" }, deadline: ServiceRun.Deadline());
        Assert.Equal(10, wrongSecret.ErrorCode);
        Assert.Empty(wrongSecret.AccessToken);
        var token = await run.Token();
        Assert.False(string.IsNullOrEmpty(token));

        // Both an empty token and a malformed one are tried against each guarded call: InstallPkg,
        // CreatePlist and PerformActionOnPlugin.
        foreach (var badToken in new[] { "", "not-a-token" })
        {
            Assert.Equal(10, (await elevation.InstallPkgAsync(new RequestInstallPkg { AccessToken = badToken }, deadline: ServiceRun.Deadline())).ErrorCode);
            Assert.Equal(10, (await elevation.CreatePlistAsync(new RequestCreatePlist { AccessToken = badToken }, deadline: ServiceRun.Deadline())).ErrorCode);
            var plugin = await new MFEPGrpcServices.Plugin.PluginClient(run.Channel).PerformActionOnPluginAsync(
                new RequestPluginAction { AccessToken = badToken, Plugin = "{}", Method = "Install" }, deadline: ServiceRun.Deadline());
            Assert.Equal(10, plugin.ErrorCode);
            Assert.False(plugin.Status);
        }

        // Refused calls must leave the service running; only a successful InstallPkg is expected
        // to end it.
        Assert.False(await run.Stops(), "a refused InstallPkg must not install and stop the service");
    }

    [Fact]
    public async Task InstallPkg_RunsTheInstallerOnThePackage_AndTheServiceStops()
    {
        // Constants.pkgpath is a fixed machine path, so an existing package is moved aside and put
        // back in finally; the missing parent folders are noted before anything is created, so
        // only those are removed afterwards.
        var backup = Constants.pkgpath + ".testbackup";
        var missing = MissingFolders(Constants.pkgpath);
        if (File.Exists(Constants.pkgpath)) File.Move(Constants.pkgpath, backup, true);
        try
        {
            await using var run = await ServiceRun.Start();
            var installed = Path.Join(run.Folder, "installed", "Info.plist");
            // The package built here is expected to write "version 2" to the installed path inside
            // the run folder.
            run.MakePackage(Constants.pkgpath, installed, "version 2");

            var response = await new Elevation.ElevationClient(run.Channel).InstallPkgAsync(
                new RequestInstallPkg { AccessToken = await run.Token() }, deadline: ServiceRun.Deadline());

            Assert.Equal(ErrorCode.NoError, response.ErrorCode);
            Assert.True(await run.Stops());
            // The service stops after InstallPkg answers, so the installed file is polled every
            // 100 ms for up to ServiceRun.Wait before its text and install.log are checked.
            var until = DateTime.UtcNow + ServiceRun.Wait;
            while (!File.Exists(installed) && DateTime.UtcNow < until) await Task.Delay(100);
            Assert.Equal("version 2", File.ReadAllText(installed));
            Assert.Contains("The install was successful.", File.ReadAllText(Path.Join(run.Folder, "install.log")));
        }
        finally
        {
            // The test package is deleted before the backup moves back, because File.Move without
            // overwrite throws when the target exists.
            File.Delete(Constants.pkgpath);
            if (File.Exists(backup)) File.Move(backup, Constants.pkgpath);
            RemoveIfEmpty(missing);
        }
    }

    [Fact]
    public async Task CreatePlist_WritesUpdateCheckTrueIntoTheUpdaterPreferences()
    {
        var plist = Constants.UpdateCheckerPListPath;
        // The current plist bytes are saved, or null when there is no file, so finally can restore
        // the exact file.
        var before = File.Exists(plist) ? File.ReadAllBytes(plist) : null;
        var missing = MissingFolders(plist);
        try
        {
            // The folder is created and the file removed, so the service must create the plist
            // itself.
            Directory.CreateDirectory(Path.GetDirectoryName(plist));
            File.Delete(plist);
            await using var run = await ServiceRun.Start();

            var response = await new Elevation.ElevationClient(run.Channel).CreatePlistAsync(
                new RequestCreatePlist { AccessToken = await run.Token() }, deadline: ServiceRun.Deadline());

            Assert.Equal(ErrorCode.NoError, response.ErrorCode);
            // The result is read back with Quanero's PListHelper over the real file system, and
            // the key UpdateCheck must hold "true".
            var quaneroPlist = new Quanero.Sharable.Common.Concrete.PListHelper(new System.IO.Abstractions.FileSystem());
            Assert.Equal("true", quaneroPlist.Read("UpdateCheck", plist));
        }
        finally
        {
            // Deleting first clears the test's plist even when no file existed before; folders the
            // test created are removed only if they are left empty.
            File.Delete(plist);
            if (before != null) File.WriteAllBytes(plist, before);
            RemoveIfEmpty(missing);
        }
    }

    [Fact]
    public async Task PluginActions_ChangeTheHostFoldersAndTheRecord()
    {
        // The callback lays out the ILLUSTRATOR source files with content v1 before the service
        // starts.
        await using var run = await ServiceRun.Start(r => MakePluginSource(r, "ILLUSTRATOR", "v1"));
        var token = await run.Token();
        var client = new MFEPGrpcServices.Plugin.PluginClient(run.Channel);
        var plugin = new Plugin { PluginId = "ILLUSTRATOR", HostId = "ILST", Version = "1.0" };
        var installed = Path.Join(run.HostFolder("ILST"), "ILLUSTRATOR", "plugin.aip");
        var disabled = Path.Join(run.Data, "Disabled", "ILST", "ILLUSTRATOR", "plugin.aip");
        var prerequisite = Path.Join(run.HostFolder("ILST", "Required"), "shared.lib");
        // Act serializes the plugin at call time, so a later change to plugin.Version reaches the
        // service.
        async Task<bool> Act(string method) => (await client.PerformActionOnPluginAsync(new RequestPluginAction
        {
            AccessToken = token, Plugin = JsonConvert.SerializeObject(plugin), Method = method
        }, deadline: ServiceRun.Deadline())).Status;
        // plugins.json must hold exactly one entry, because Single throws otherwise.
        Plugin Recorded() => JsonConvert.DeserializeObject<List<Plugin>>(File.ReadAllText(Path.Join(run.Data, "plugins.json"))).Single();

        // Each step depends on the state the previous one left, so the order of these calls
        // matters.
        Assert.False(await Act("Enable"), "nothing installed to enable");

        Assert.True(await Act("Install"));
        Assert.Equal("v1", File.ReadAllText(installed));
        Assert.True(Recorded() is { IsInstalled: true, IsEnabled: true, Version: "1.0" });

        // Disable moves the file from the host folder to Data/Disabled/<host>/<plugin>, and the
        // record still shows the plugin as installed.
        Assert.True(await Act("Disable"));
        Assert.False(File.Exists(installed));
        Assert.Equal("v1", File.ReadAllText(disabled));
        Assert.True(Recorded() is { IsInstalled: true, IsEnabled: false });

        Assert.True(await Act("Enable"));
        Assert.True(File.Exists(installed) && !File.Exists(disabled));
        Assert.True(Recorded().IsEnabled);

        // New source content v2 and version 2.0 let the test see that Update both replaced the
        // file and stored the new version.
        MakePluginSource(run, "ILLUSTRATOR", "v2");
        plugin.Version = "2.0";
        Assert.True(await Act("Update"));
        Assert.Equal("v2", File.ReadAllText(installed));
        Assert.True(Recorded() is { IsUpdated: true, Version: "2.0" });

        Assert.True(await Act("CopyPrerequisitesFiles"));
        Assert.True(File.Exists(prerequisite));
        Assert.True(await Act("DeletePrerequisitesFiles"));
        Assert.False(File.Exists(prerequisite));

        // Uninstall must remove the plugin's whole folder under the host, not just the file.
        Assert.True(await Act("Uninstall"));
        Assert.False(Directory.Exists(Path.GetDirectoryName(installed)));
        Assert.True(Recorded() is { IsInstalled: false, IsEnabled: false });
    }

    [Fact]
    public async Task PluginActions_AnswerFalseWhenTheWorkCannotBeDone()
    {
        await using var run = await ServiceRun.Start(r => MakePluginSource(r, "INDESIGN", "v1"));
        var token = await run.Token();
        var client = new MFEPGrpcServices.Plugin.PluginClient(run.Channel);
        async Task<bool> Act(Plugin plugin, string method) => (await client.PerformActionOnPluginAsync(new RequestPluginAction
        {
            AccessToken = token, Plugin = JsonConvert.SerializeObject(plugin), Method = method
        }, deadline: ServiceRun.Deadline())).Status;

        // Each call breaks one condition, named in its message, and must answer false instead of
        // throwing.
        Assert.False(await Act(new Plugin { PluginId = "ILLUSTRATOR", HostId = "ILST" }, "Install"), "no plugin files");
        Assert.False(await Act(new Plugin { PluginId = "INDESIGN", HostId = "PHXS" }, "Install"), "host not in the settings");
        Assert.False(await Act(new Plugin { PluginId = "INDESIGN", HostId = "IDSN" }, "Update"), "not installed");
        Assert.False(await Act(new Plugin { PluginId = "INDESIGN", HostId = "IDSN" }, "CopyPrerequisitesFiles"), "host has no prerequisites folder");
        // Even the refused IDSN calls must leave no host folder behind.
        Assert.False(Directory.Exists(run.HostFolder("IDSN")));
    }

    [Fact]
    public async Task UninstallCleanup_RemovesEveryPluginAndTheIllustratorPrerequisites_AndTheServiceStops()
    {
        await using var run = await ServiceRun.Start(r =>
        {
            MakePluginSource(r, "ILLUSTRATOR", "v1");
            MakePluginSource(r, "INDESIGN", "v1");
        });
        var token = await run.Token();
        var plugins = new MFEPGrpcServices.Plugin.PluginClient(run.Channel);
        // ILLUSTRATOR is installed with its prerequisites and INDESIGN without them, so the
        // cleanup meets both layouts.
        foreach (var (id, host, method) in new[] { ("ILLUSTRATOR", "ILST", "Install"), ("ILLUSTRATOR", "ILST", "CopyPrerequisitesFiles"), ("INDESIGN", "IDSN", "Install") })
        {
            var plugin = JsonConvert.SerializeObject(new Plugin { PluginId = id, HostId = host });
            Assert.True((await plugins.PerformActionOnPluginAsync(new RequestPluginAction { AccessToken = token, Plugin = plugin, Method = method }, deadline: ServiceRun.Deadline())).Status);
        }

        var response = await new Cleanup.CleanupClient(run.Channel).UninstallCleanupAsync(
            new RequestUninstallationCleanup { AccessToken = token }, deadline: ServiceRun.Deadline());

        Assert.Equal(ErrorCode.NoError, response.ErrorCode);
        // The host folders must still exist and be empty, since GetFileSystemEntries throws on a
        // folder that is gone.
        Assert.Empty(Directory.GetFileSystemEntries(run.HostFolder("ILST")));
        Assert.Empty(Directory.GetFileSystemEntries(run.HostFolder("IDSN")));
        Assert.Empty(Directory.GetFileSystemEntries(run.HostFolder("ILST", "Required")));
        // Cleanup, like InstallPkg, ends the service.
        Assert.True(await run.Stops());
    }

    [Fact]
    public async Task FireAndForget_ReachesTheRegisteredCallback()
    {
        await using var run = await ServiceRun.Start();
        var received = new TaskCompletionSource<FireAndForgetRequest>();
        // The callback is registered on the IGrpcServer from the run's host container before the
        // send, and completes the TaskCompletionSource with the first request; TrySetResult
        // ignores any later requests.
        run.Host.Services.GetRequiredService<IGrpcServer>().RegisterCallbackToReceiveGrpcEvent(request =>
        {
            received.TrySetResult(request);
            return Task.CompletedTask;
        });

        var response = await new FireAndForget.FireAndForgetClient(run.Channel).SendAsync(
            new FireAndForgetRequest { EventName = "UpdateCheck", Payload = "{}" }, deadline: ServiceRun.Deadline());

        Assert.True(response.Received);
        // Received only acknowledges the call; waiting on the task checks that the event reached
        // the callback, and WaitAsync throws a TimeoutException after ServiceRun.Wait.
        Assert.Equal("UpdateCheck", (await received.Task.WaitAsync(ServiceRun.Wait)).EventName);
    }

    /// <summary>The folders above a fixed Mac path that this machine lacks, innermost first.</summary>
    private static List<string> MissingFolders(string path)
    {
        var missing = new List<string>();
        // Walks up from the file's folder until a folder exists, e.g. for /Library/A/B/x.pkg with
        // only /Library present it returns /Library/A/B, then /Library/A.
        for (var folder = Path.GetDirectoryName(path); !Directory.Exists(folder); folder = Path.GetDirectoryName(folder)) missing.Add(folder);
        return missing;
    }

    /// <summary>Removes the folders a test made, unless something else has put files in them meanwhile.</summary>
    private static void RemoveIfEmpty(List<string> folders)
    {
        // Where is evaluated lazily and the list runs innermost first, so a child is deleted
        // before its parent is checked, and the parent can then count as empty.
        foreach (var folder in folders.Where(f => Directory.Exists(f) && !Directory.EnumerateFileSystemEntries(f).Any())) Directory.Delete(folder);
    }

    /// <summary>The product's files of a plugin: its Plugin folder and one prerequisite.</summary>
    private static void MakePluginSource(ServiceRun run, string pluginId, string content)
    {
        // Lays out Sources/<plugin>/Plugin/plugin.aip and Prerequisites/shared.lib, both holding
        // the given content; calling it again overwrites both files, which the Update step relies
        // on.
        var folder = Path.Join(run.Sources, pluginId);
        Directory.CreateDirectory(Path.Join(folder, "Plugin"));
        Directory.CreateDirectory(Path.Join(folder, "Prerequisites"));
        File.WriteAllText(Path.Join(folder, "Plugin", "plugin.aip"), content);
        File.WriteAllText(Path.Join(folder, "Prerequisites", "shared.lib"), content);
    }
}
