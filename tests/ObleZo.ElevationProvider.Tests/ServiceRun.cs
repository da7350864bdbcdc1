/*
 * Runs the elevation provider inside the test process and gives tests a gRPC channel to it over a
 * Unix domain socket. Start sets process-wide variables for the socket folder, the installer log
 * and a PATH with stubs/bin first. It then writes a plugin settings JSON that names the source,
 * data and per-host folders under a temporary folder, and lets the caller adjust that folder.
 * Finally it builds and runs the host from Program and polls the ping service until it answers.
 * Environment variables are shared by the whole process, so test parallelization is off for the
 * assembly.
 */
using System.Formats.Tar;
using System.Net.Sockets;
using Grpc.Core;
using Grpc.Net.Client;
using GrpcServices;
using Microsoft.Extensions.Hosting;
using ObleZo.ElevationProvider;
using Quanero.Sharable.GrpcConfig;
using GrpcConstant = ObleZo.Utilities.Constant.Grpc;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleZo.ElevationProvider.Tests;

/// <summary>
/// The service started as Program builds it, in a temporary folder that holds its socket
/// (QUANERO_SOCKET_DIR), its plugin settings and stand-in host folders; stubs/bin first on PATH.
/// </summary>
public sealed class ServiceRun : IAsyncDisposable
{
    /// <summary>
    /// Upper bound for WaitFor polling, for Stops, and for the shutdown wait in DisposeAsync.
    /// </summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Its token is what RunAsync stops on; DisposeAsync cancels it.
    /// </summary>
    private readonly CancellationTokenSource stop = new();

    public string Folder { get; } = Directory.CreateTempSubdirectory("mfep-test-").FullName;

    public IHost Host { get; private set; }

    public Task Running { get; private set; }

    public GrpcChannel Channel { get; private set; }

    /// <summary>
    /// The service puts its socket here because QUANERO_SOCKET_DIR is set to Folder; the channel's
    /// connect callback dials this path.
    /// </summary>
    public string Socket => Path.Join(Folder, GrpcConstant.CONNECTION_END_POINT);

    public string Sources => Path.Join(Folder, "source");

    public string Data => Path.Join(Folder, "data");

    /// <summary>
    /// For example, HostFolder("ILST", "Required") gives &lt;Folder&gt;/hosts/ILST/Required, which
    /// the settings below use as the ILST prerequisites folder.
    /// </summary>
    public string HostFolder(string host, string kind = "Plug-ins") => Path.Join(Folder, "hosts", host, kind);

    public static async Task<ServiceRun> Start(Action<ServiceRun> beforeStart = null)
    {
        var run = new ServiceRun();
        Environment.SetEnvironmentVariable("QUANERO_SOCKET_DIR", run.Folder);
        Environment.SetEnvironmentVariable("INSTALLER_LOG", Path.Join(run.Folder, "install.log"));
        var stubs = Path.Join(RepoRoot(), "stubs", "bin");
        var path = Environment.GetEnvironmentVariable("PATH");
        // Prepends stubs/bin only once, so repeated Start calls in one process do not keep growing
        // PATH; the colon separator is the Unix one.
        if (!path.StartsWith(stubs))
        {
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
        }

        var settings = Path.Join(run.Folder, "pluginsettings.json");
        File.WriteAllText(settings, Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            SourceFolder = run.Sources,
            DataFolder = run.Data,
            Hosts = new Dictionary<string, object>
            {
                ["ILST"] = new { PluginFolder = run.HostFolder("ILST"), PrerequisitesFolder = run.HostFolder("ILST", "Required") },
                ["IDSN"] = new { PluginFolder = run.HostFolder("IDSN") },
            }
        }));
        // Runs after the settings file exists but before the host is built, so a test can seed
        // folders or rewrite the settings the service reads at start.
        beforeStart?.Invoke(run);

        run.Host = new Program().CreateHostBuilder([$"--PluginSettings={settings}"]).Build();
        // Not awaited: Running completes when the host stops, and WaitFor and Stops watch it.
        run.Running = run.Host.RunAsync(run.stop.Token);
        // The host name in the address is never dialled; ConnectCallback opens every connection on
        // the Unix socket instead.
        run.Channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
        {
            HttpHandler = new SocketsHttpHandler
            {
                ConnectCallback = async (_, token) =>
                {
                    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(run.Socket), token);
                    // Passing true makes the stream own the socket, so disposing the stream closes
                    // it.
                    return new NetworkStream(socket, true);
                }
            }
        });
        // Ping throws RpcException until the socket listens; WaitFor retries every 100 ms and
        // fails the test if the host ends or Wait passes.
        await run.WaitFor(async () =>
        {
            try
            {
                await new PingPong.PingPongClient(run.Channel).PingAsync(new PingRequest(), deadline: Deadline());
                return true;
            }
            catch (RpcException)
            {
                return false;
            }
        });
        return run;
    }

    /// <summary>
    /// A fresh ten-second deadline is taken for each call.
    /// </summary>
    public static DateTime Deadline() => DateTime.UtcNow.AddSeconds(10);

    public async Task<string> Token()
    {
        var response = await new Authentication.AuthenticationClient(Channel)
            .AuthenticateAsync(new AuthenticationRequest { SecretKey = GrpcConstant.SECRET_KEY_MFEP }, deadline: Deadline());
        return response.AccessToken;
    }

    /// <summary>Polls until the condition holds; fails after Wait.</summary>
    public async Task WaitFor(Func<Task<bool>> condition)
    {
        // The condition is checked before any delay, so a condition that is already true returns
        // at once.
        var until = DateTime.UtcNow + Wait;
        while (!await condition())
        {
            // The service ending is checked before the timeout, so a crash is reported as such
            // rather than as a timeout.
            Assert.False(Running.IsCompleted, "the service ended");
            Assert.True(DateTime.UtcNow < until, "timed out");
            await Task.Delay(100);
        }
    }

    /// <summary>True when the service stops of itself within Wait.</summary>
    public async Task<bool> Stops() => await Task.WhenAny(Running, Task.Delay(Wait)) == Running;

    /// <summary>Makes a package of the installer stand-in's format: a tar with the payload under Payload/.</summary>
    public void MakePackage(string pkg, string payloadFile, string content)
    {
        var tree = Path.Join(Folder, "pkgtree");
        // TrimStart keeps an absolute payload path inside the tree, e.g. "/Library/x.txt" becomes
        // pkgtree/Payload/Library/x.txt.
        var file = Path.Join(tree, "Payload", payloadFile.TrimStart('/'));
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, content);
        Directory.CreateDirectory(Path.GetDirectoryName(pkg));
        // pkgtree is kept between calls, so files written by earlier calls are packed again; the
        // old package is deleted before a new tar is created.
        File.Delete(pkg);
        // Passing false leaves pkgtree itself out of the entry names, so they start with Payload/.
        TarFile.CreateFromDirectory(tree, pkg, false);
    }

    public async ValueTask DisposeAsync()
    {
        // Cancel first, then wait up to Wait for the host to end, before disposing the channel and
        // host and deleting the folder that holds the socket.
        stop.Cancel();
        await Task.WhenAny(Running, Task.Delay(Wait));
        Channel.Dispose();
        Host.Dispose();
        Directory.Delete(Folder, true);
    }

    private static string RepoRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs from the test output folder until a folder holds stubs/bin/installer.
        while (!File.Exists(Path.Join(folder.FullName, "stubs", "bin", "installer")))
        {
            folder = folder.Parent;
        }

        return folder.FullName;
    }
}
