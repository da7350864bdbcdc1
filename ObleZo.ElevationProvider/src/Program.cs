/*
 * Starts the elevation provider. The constructor builds the system, build, process, file and path
 * helpers before any host exists, and Main uses the path helper's LogPath to set up Serilog before
 * it builds and runs the generic host. CreateHostBuilder registers those same objects as
 * singletons next to the gRPC, plugin and plist services, and it adds ElevationProviderService,
 * which the host starts once the container is built.
 */
using System.IO.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ObleZo.ElevationProvider.Abstracts;
using ObleZo.Utilities;
using ObleZo.Utilities.Abstract;
using Quanero.GrpcServer;
using Quanero.GrpcServer.Interface;
using Quanero.GrpcServer.WebBuilderWrapper;
using Quanero.Plugin.Core;
using Quanero.Plugin.Core.Interface;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.GrpcConfig;
using Quanero.Sharable.WrapperImplementations;
using Quanero.Sharable.WrapperInterfaces;
using Serilog;

namespace ObleZo.ElevationProvider;

/// <summary>
/// Composition root of the elevation provider: the objects that exist before the host are built
/// here and registered as singletons; the gRPC server starts when InitActor receives Init.
/// </summary>
public class Program
{
    private readonly ISystemInfo systemInfo;
    private readonly IBuildInfo buildInfo;
    private readonly IQuaneroProcessHelper processHelper;
    private readonly IFileSystem fileSystem;
    private readonly IElevationProviderPathHelper pathHelper;
    private readonly IAccessTokenManager accessTokenManager;

    public Program()
    {
        // systemInfo is created first because the process helper factory and the path helper
        // factory both choose their class from its Platform.
        systemInfo = new Quanero.Sharable.SystemInfo();
        buildInfo = new BuildInfo();
        processHelper = new QuaneroProcessHelperFactory(systemInfo).Create();
        fileSystem = new FileSystem();
        // The path helper is built here rather than taken from the container because Main reads
        // its LogPath before the host exists.
        pathHelper = new PathHelper.Factory(systemInfo, buildInfo).Create();
        accessTokenManager = new AccessTokenManager();
    }

    public static void Main(string[] args)
    {
        var program = new Program();
        // Logging is configured before the host, so failures while it is being built still reach
        // the console and the log file.
        Log.Logger = new LoggerConfiguration().WriteTo.Console().WriteTo.File(program.pathHelper.LogPath).CreateLogger();
        try
        {
            program.CreateHostBuilder(args).Build().Run();
        }
        catch (Exception ex)
        {
            // Any exception from building or running the host ends up here and is logged, and Main
            // then returns normally.
            Log.Error(ex, "Exception occured while running the elevation provider");
        }
        finally
        {
            // CloseAndFlush runs on both paths, so buffered writes to the log file are not lost at
            // exit.
            Log.CloseAndFlush();
        }
    }

    /// <summary>The setting PluginSettings (--PluginSettings=FILE) names another plugin settings file.</summary>
    public IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .UseSerilog()
            .ConfigureServices((hostContext, services) =>
            {
                // Without the setting, the plugin manager reads pluginsettings.json from the
                // executable's folder.
                var pluginSettings = hostContext.Configuration["PluginSettings"] ?? Path.Join(AppContext.BaseDirectory, "pluginsettings.json");
                var componentProviderFactory = new ApplicationComponentProviderFactory(buildInfo, new Quanero.Sharable.Common.Concrete.PListHelper(fileSystem));
                services.AddSingleton<IGrpcServer, GrpcServer.GrpcServer>();
                services.AddSingleton<IGrpcConnectionOptions>(new GrpcConnectionOptions(Utilities.Constant.Grpc.CONNECTION_END_POINT));
                services.AddSingleton<IWebHostBuilderWrapper, WebHostBuilderWrapper>();
                services.AddSingleton<IGrpcServerHelper, GrpcServerHelper>();
                services.AddSingleton(processHelper);
                // The component provider is chosen once, at registration, for the current
                // platform.
                services.AddSingleton(componentProviderFactory.Create(systemInfo.Platform));
                services.AddSingleton<IActionActorWrapper, ActionActorWrapper>();
                services.AddSingleton<IPluginManager>(new PluginManager(fileSystem, pluginSettings));
                // There are two plist helpers. The shared one above only feeds the component
                // provider factory, and the container hands out this one for the ObleZo interface.
                services.AddSingleton<ObleZo.Utilities.Abstract.IPListHelper>(new ObleZo.Utilities.PListHelper(fileSystem, processHelper));
                services.AddSingleton(pathHelper);
                services.AddSingleton(accessTokenManager);
                services.AddSingleton(systemInfo);
                services.AddSingleton(buildInfo);
                services.AddSingleton(fileSystem);
                services.AddHostedService<ElevationProviderService>();
            });
    }
}
