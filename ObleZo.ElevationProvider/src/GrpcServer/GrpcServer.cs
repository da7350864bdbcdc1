/*
 * Hosts the gRPC endpoints on Kestrel. The constructor registers routing, six gRPC services and
 * the interceptor on the web host builder. Start builds the host once, starts it, and opens access
 * to the IPC endpoint path with a platform shell command, while Stop shuts the host down if it was
 * ever built. Fire-and-forget calls pass through GrpcInterceptor, which receives this server, and
 * ExecuteAsync forwards them to the single callback set by RegisterCallbackToReceiveGrpcEvent.
 */
namespace ObleZo.ElevationProvider.GrpcServer;

using global::GrpcServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using ObleZo.ElevationProvider.GrpcServices;
using ObleZo.Utilities.GrpcServices;
using Quanero.GrpcServer;
using Quanero.GrpcServer.Interface;
using Quanero.GrpcServer.Service;
using Quanero.GrpcServer.WebBuilderWrapper;
using Quanero.GrpcServices.Service;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.GrpcConfig;

public class GrpcServer : IGrpcServer, IAsyncCallback
{
    private readonly IQuaneroProcessHelper processHelper;
    private readonly ISystemInfo systemInfo;
    private readonly IGrpcConnectionOptions serverOptions;
    private readonly IWebHostBuilderWrapper webHostBuilderWrapper;
    private readonly IGrpcServerHelper grpcServerHelper;
    /// <summary>
    /// Holds at most one callback, and a later registration replaces the earlier one.
    /// </summary>
    private Func<FireAndForgetRequest, Task>? GrpcServerMessageReceivedEvent;

    /// <summary>
    /// Built on the first Start and reused by later Start calls. While it is null, Stop has nothing
    /// to do.
    /// </summary>
    private IWebHost? webHost = null;

    public GrpcServer(IQuaneroProcessHelper processHelper, ISystemInfo systemInfo, IGrpcConnectionOptions serverOptions, IWebHostBuilderWrapper webHostBuilderWrapper, IGrpcServerHelper grpcServerHelper)
    {
        this.serverOptions = serverOptions;
        this.processHelper = processHelper;
        this.systemInfo = systemInfo;
        this.webHostBuilderWrapper = webHostBuilderWrapper;
        this.grpcServerHelper = grpcServerHelper;
        this.ConfigureWebHostBuilder();
        this.ConfigureService();
    }

    public virtual async Task Start()
    {
        this.grpcServerHelper.ConfigureListeningOptions(this.serverOptions, this.webHostBuilderWrapper);

        // Listening options are applied before the build. Once webHost exists, the builder is not
        // built again.
        this.webHost = this.webHost ?? this.webHostBuilderWrapper.Build();
        Task startTask = this.webHost.StartAsync();
        // Permissions on the endpoint path are set while the host is still starting. If the
        // command fails, the exception leaves Start before startTask is awaited.
        this.OpenConnectionToAll(this.serverOptions.ConnectionEndPoint);
        await startTask;
    }

    public virtual async Task Stop()
    {
        if (this.webHost == null)
        {
            return;
        }

        await this.webHost.StopAsync();
    }

    /// <summary>
    /// This only queues a registration on the builder, so it reaches the container only if it is
    /// called before Start first builds the host.
    /// </summary>
    public void AddSingletonDependency<T>(T obj) where T : class
    {
        this.webHostBuilderWrapper.ConfigureServices(services =>
        {
            services.AddSingleton(obj);
        });
    }

    public void RegisterCallbackToReceiveGrpcEvent(Func<FireAndForgetRequest, Task> grpcServerMessageReceivedEvent)
    {
        this.GrpcServerMessageReceivedEvent = grpcServerMessageReceivedEvent;
    }

    public async Task ExecuteAsync(FireAndForgetRequest request)
    {
        // With no callback registered, the request is dropped and the call completes at once.
        if (this.GrpcServerMessageReceivedEvent != null)
        {
            await this.GrpcServerMessageReceivedEvent(request);
        }
    }

    private void ConfigureWebHostBuilder()
    {
        this.webHostBuilderWrapper.Configure(appBuilder =>
        {
            appBuilder.UseRouting();
            appBuilder.UseEndpoints(endPointsRouteBuilder =>
            {
                endPointsRouteBuilder.MapGrpcService<ElevationService>();
                endPointsRouteBuilder.MapGrpcService<PingPongService>();
                endPointsRouteBuilder.MapGrpcService<PluginService>();
                endPointsRouteBuilder.MapGrpcService<AuthenticationService>();
                endPointsRouteBuilder.MapGrpcService<CleanupService>();
                endPointsRouteBuilder.MapGrpcService<FireAndForgetService>();
            });
        }).UseKestrel().UseUrls([""]);
    }

    private void ConfigureService()
    {
        this.webHostBuilderWrapper.ConfigureServices(services =>
        {
            // The interceptor is attached only to FireAndForgetService, and the other services run
            // without it.
            services.AddGrpc().AddServiceOptions<FireAndForgetService>(options =>
            {
                options.Interceptors.Add<GrpcInterceptor>();
            });
            services.AddSingleton(provider => new GrpcInterceptor(this));
        });
    }

    private void OpenConnectionToAll(string ipcServerPath)
    {
        string command = this.GetCommandToBeExecuted(ipcServerPath);
        (int exitCode, string stdout, string stderr) = this.processHelper.ExecCommand(command);
        if (exitCode != 0) throw new InvalidOperationException("Command execution failed with error: " + stderr);
    }

    private string GetCommandToBeExecuted(string ipcServerPath)
    {
        switch (this.systemInfo.Platform)
        {
            // Wraps the path in single quotes and escapes each embedded single quote as '\''. For
            // example, /tmp/a'b becomes chmod 777 '/tmp/a'\''b'.
            case PLATFORM.MAC: return $"chmod 777 '{ipcServerPath?.Replace("'", "'\\''")}'";

            case PLATFORM.WIN:
                // S-1-1-0 is the well-known Everyone SID and (F) is full access. The path is only
                // wrapped in double quotes, with no escaping.
                return "icacls \"" + ipcServerPath + "\" /grant *S-1-1-0:(F)";

            default: throw new PlatformNotSupportedException();
        }
    }
}
