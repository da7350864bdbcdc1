/*
 * Builds a generic host by hand with the services the updater registers, but with a system that
 * reports Windows, then starts the Windows install service and waits for its first exit request.
 * RecordedExit turns that exit into a completed task, so the test can await it with a timeout
 * instead of the process ending. Afterwards the test checks that the elevation provider has
 * exited, that no tray record was added, and that the Manager script received the installer zip's
 * url.
 */
using System.IO.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ObleZo.Updater.Abstracts;
using ObleZo.Updater.Concrete;
using ObleZo.Updater.Enums;
using ObleZo.Updater.Helpers;
using ObleZo.Updater.Interface;
using Quanero.IpcClient;
using Quanero.IpcClient.Interface;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.NamedPipeOptions;
using Quanero.Sharable.SocketOptions;

namespace ObleZo.Updater.Tests;

/// <summary>
/// The Windows install as Program joins it on Windows: InitializeHelper's Windows service for
/// --installupdate, with this test's ISystemInfo saying Windows. The rest is what runs here: the
/// named pipes are Unix sockets, taskkill is replaced by the Mac process helper (no cmd.exe), the
/// Manager is a script at the path the code builds, and exits are recorded instead of taken.
/// </summary>
[Collection(MacPathsCollection.Name)]
public class WindowsInstallTests(UpdaterRun run)
{
    /// <summary>
    /// Reports Windows, so platform checks in the services take their Windows paths.
    /// </summary>
    private class WindowsSystem : ISystemInfo
    {
        public PLATFORM Platform => PLATFORM.WIN;
        public string OsVersion => "10.0.26100";
        public CPU_ARCH CpuArchitecture => CPU_ARCH.X64;
        public string MachineId => "test-machine";
    }

    /// <summary>
    /// The install location points into the test folder, and the Manager's path is built from it.
    /// </summary>
    private class Build(string installLocation) : IBuildInfo
    {
        public string Version => typeof(Program).Assembly.GetName().Version!.ToString();
        public string ApplicationName => "ObleZo";
        public string Name => "ObleZo.Updater";
        public string InstallLocation => installLocation;
        public BUILD_ENVIRONMENT Environment => BUILD_ENVIRONMENT.PRODUCTION;
    }

    /// <summary>
    /// Records exit codes instead of ending the process. TrySetResult keeps only the first code, so
    /// a later exit cannot overwrite the one the test checks; RequestExit counts as exit 0.
    /// </summary>
    private class RecordedExit : IEnvironmentExitHelper
    {
        public TaskCompletionSource<int> First { get; } = new();
        public void RequestExit() => Exit(0);
        public void Exit(int exitCode) => First.TrySetResult(exitCode);
    }

    [Fact]
    public async Task Install_on_Windows_cleans_up_through_the_provider_and_starts_the_Manager_with_the_url()
    {
        run.Publish("2.0.0");
        var installLocation = Path.Join(run.Folder, "ObleZo");
        var managerArgs = Path.Join(run.Folder, "manager-args");
        // The code joins the install folder and "\ObleZo Manager.exe": here that is one file name.
        var manager = installLocation + "\\ObleZo Manager.exe";
        // The script writes its arguments to managerArgs, which the last assertion reads.
        File.WriteAllText(manager, $"#!/bin/sh\necho \"$@\" > '{managerArgs}'\n");
        File.SetUnixFileMode(manager, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        using var provider = run.StartElevationProvider();
        // The socket folder variable is set to the fixture's folder before the host is built or
        // started.
        Environment.SetEnvironmentVariable("QUANERO_SOCKET_DIR", run.Sockets);
        var exit = new RecordedExit();

        using var host = Host.CreateDefaultBuilder()
            .ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["NewUpdateVersionUrl"] = $"{run.BaseUrl}/updates/manifest-{{version}}.xml"
            }))
            .ConfigureServices(services =>
            {
                services.AddHttpClient("DEFAULT");
                services.AddSingleton<ISystemInfo, WindowsSystem>();
                services.AddSingleton<IBuildInfo>(new Build(installLocation));
                services.AddSingleton<IQuaneroProcessHelper>(new QuaneroProcessHelper(PLATFORM.MAC));
                services.AddSingleton<ISysUserInfo, SysUserInfo>();
                services.AddSingleton<IEnvironmentExitHelper>(exit);
                services.AddSingleton<IUtility, Utility>();
                services.AddSingleton<ISocketOptions, SocketOptions>();
                services.AddSingleton<INamedPipeOptions, NamedPipeOptions>();
                services.AddSingleton<IGrpcChannelFactory, GrpcChannelFactory>();
                services.AddSingleton<IGrpcConnectionOptionsProvider, GrpcConnectionOptionsProvider>();
                services.AddSingleton<IMFEPClient, MFEPClient>();
                services.AddSingleton<ITrayClient, TrayClient>();
                services.AddSingleton<IMfepCleanupHelper, MfepCleanupHelper>();
                // Adds the hosted service that Program uses on Windows for this mode; StartAsync
                // below starts it.
                services.AddHostedServiceForWin(ApplicationMode.INSTALLUPDATE);
            })
            .Build();
        // Counts the tray records first, so the comparison afterwards sees only what this install
        // added.
        var trayBefore = run.TrayRecords().Count;
        await host.StartAsync();

        // Waits for the first exit the service requests and throws a TimeoutException after
        // UpdaterRun.Wait if none comes. StopAsync then ends the host, which is still running.
        var exitCode = await exit.First.Task.WaitAsync(UpdaterRun.Wait);
        await host.StopAsync();

        UpdaterRun.WaitForExit(provider);
        Assert.Equal(0, exitCode);
        Assert.Equal(trayBefore, run.TrayRecords().Count);
        Assert.True(provider.HasExited);
        // Trim drops the newline that echo appends.
        Assert.Equal($"--updater --url={run.BaseUrl}/updates/QUANEROInstaller.zip", File.ReadAllText(managerArgs).Trim());
    }
}
