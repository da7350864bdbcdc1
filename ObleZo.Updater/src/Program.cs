/*
 * Entry point of the updater. It builds the platform services by hand in the constructor, installs
 * the resulting Serilog logger, then runs a generic host whose container receives those prebuilt
 * objects as singletons alongside types it constructs itself. The update mode is derived from the
 * command-line arguments that start with "--". That mode decides the log file names and which
 * hosted services the platform-specific initializer registers. Start-up failures are logged and
 * produce exit code -1, and unhandled exceptions end the process with -1.
 */
using System.IO.Abstractions;
using Akka.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ObleZo.Updater.Abstracts;
using ObleZo.Updater.Concrete;
using Serilog;
using Microsoft.Extensions.Hosting;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.FileSystem;
using Quanero.Sharable.Common.Helper;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.Common.Logger;
using Quanero.Sharable.Common.RegistryHelper;
using Quanero.Sharable.ConfigHelper;
using Quanero.Sharable.GrpcConfig;
using Quanero.Sharable.SettingsManager;
using Quanero.Download;
using Quanero.Download.Interface;
using ObleZo.Updater.EnvironmentExit;
using ObleZo.Updater.Interface;
using ObleZo.Utilities;
using ObleZo.Utilities.Abstract;
using IHttpClient = Quanero.HttpClient.Interface.IHttpClient;
using Microsoft.Extensions.Logging;
using Quanero.Sharable.ApplicationComponentProvider;
using Quanero.Sharable.NamedPipeOptions;
using Quanero.IpcClient;
using Quanero.IpcClient.Interface;
using Quanero.Sharable.SocketOptions;
using Quanero.HttpClient;
using Quanero.Sharable.WrapperInterfaces;
using Quanero.Sharable.WrapperImplementations;
using ObleZo.Updater.Helpers;

namespace ObleZo.Updater;

public class Program
{
    /// <summary>
    /// Objects built once by the constructor; most of them are later handed to the host's container
    /// as shared instances.
    /// </summary>
    private readonly IEnvironmentWrapper environmentWrapper;
    private readonly IFileSystem fileSystem;
    private readonly ISystemInfo systemInfo;
    private readonly IUpdaterContextProvider updaterContextProvider;
    private readonly IVersionHelper versionHelper;
    private readonly IBuildInfo buildInfo;
    private readonly IUserSettingsManager quaneroUserSettingsManager;
    private readonly ISystemSettingsManager quaneroSystemSettingsManager;
    private readonly IUserInstallationIdProvider installationIdProvider;
    private readonly Serilog.ILogger logger;
    private readonly IQuaneroProcessHelper processHelper;
    private readonly IUpdaterPathHelper pathHelper;
    private readonly Quanero.Sharable.Common.Interface.IPathHelper quaneroPathHelper;
    private readonly IConfiguration config;
    private readonly ObleZo.Utilities.Abstract.IPListHelper pListHelper;
    private readonly IAppConfigManager appConfigManager;
    private readonly IHttpHeadersRegistry httpHeadersRegistry;
    private readonly IConfigHelper configHelper;
    private readonly ISysUserInfo sysUserInfo;
    private readonly IApplicationComponentProvider applicationComponentProvider;

    /// <summary>
    /// The order here follows the dependencies: the settings managers come before the path helper
    /// factory, the Quanero path helper before configuration is loaded, and configuration plus the
    /// installation id before the logger.
    /// </summary>
    public Program(string[] args)
    {
        buildInfo = new BuildInfo();
        systemInfo = new Quanero.Sharable.SystemInfo();
        configHelper = new ConfigHelper(() => new ConfigurationBuilder());

        var version = buildInfo.Version;
        // Each header name maps to a set of values. The build version feeds both x-dt-app-version
        // and user-agent; for example, version 1.2.3 gives the user-agent mda/1.2.3.
        var headers = new Dictionary<string, ISet<string>>
        {
            { "x-dt-app-version", new HashSet<string> { version } },
            { "user-agent", new HashSet<string> { $"mda/{version}" } },
            { "x-machine-id", new HashSet<string> { systemInfo.MachineId } },
            { "x-unauthorized-redirect", new HashSet<string> { "false" } },
            { "X-Request-Source", new HashSet<string> { "MAS_DESKTOP_APP" } }
        };
        httpHeadersRegistry = new HttpHeadersRegistry(headers);
        environmentWrapper = new EnvironmentWrapper();
        fileSystem = new FileSystem();
        processHelper = new QuaneroProcessHelperFactory(systemInfo).Create();
        sysUserInfo = new SysUserInfoFactory(systemInfo, processHelper).Create();
        pListHelper = new ObleZo.Utilities.PListHelper(fileSystem, processHelper);
        // The context sees only the "--" arguments, while the host builder later receives the full
        // array.
        updaterContextProvider = new UpdaterContextProvider(FilterCommandLineArgsForMode(args));
        IVersionHelperFactory versionHelperFactory = new ObleZo.Utilities.VersionHelper.Factory(systemInfo, buildInfo);
        versionHelper = versionHelperFactory.Create();

        Quanero.Sharable.Common.Interface.IPListHelper quaneroPListHelper = new Quanero.Sharable.Common.Concrete.PListHelper(fileSystem);
        IRegistryService registryService = new RegistryService();
        var quaneroSettingsManagerFactory = new SettingsManagerFactory(systemInfo, quaneroPListHelper, buildInfo, registryService);
        quaneroUserSettingsManager = quaneroSettingsManagerFactory.CreateUserSettingsManager();
        quaneroSystemSettingsManager = quaneroSettingsManagerFactory.CreateSystemSettingsManager();

        // Creating the helpers runs their constructors, which may write a new workspace entry
        // through this user settings manager.
        IUpdaterPathHelperFactory pathHelperFactory = new PathHelper.Factory(systemInfo, buildInfo, updaterContextProvider, quaneroUserSettingsManager);
        pathHelper = pathHelperFactory.Create();
        // This is a second, separate instance, and it is used only for loading the configuration
        // below.
        quaneroPathHelper = pathHelperFactory.CreateQuaneroPathHelper();

        var configFactory = new ConfigurationFactory(quaneroPathHelper, systemInfo, buildInfo, configHelper, fileSystem);
        // The logger factory, the app config manager and the host configuration all build on this
        // one configuration object.
        config = configFactory.GetConfig("ObleZo.Updater");
        installationIdProvider = new UserInstallationIdProvider(quaneroUserSettingsManager);
        // The logger factory reads the loaded configuration, so it cannot be created any earlier.
        var loggerFactory = new QuaneroLoggerFactory(config, buildInfo, systemInfo,
            installationIdProvider, new UserInfo());
        logger = loggerFactory.GetLogger();

        appConfigManager = new AppConfigManager(config);
        var factory = new ApplicationComponentProviderFactory(buildInfo, quaneroPListHelper);
        // The component provider is chosen by the current platform.
        applicationComponentProvider = factory.Create(systemInfo.Platform);
    }

    public static void Main(string[] args)
    {
        try
        {
            // This handler covers exceptions that escape on other threads; exceptions thrown on
            // this thread inside the try reach the catch below instead.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;

            // Setting en-US for this thread and as the default for new threads keeps number and
            // date formatting independent of the machine's locale.
            var culture = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo.CurrentCulture = culture;
            System.Globalization.CultureInfo.CurrentUICulture = culture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;

            // The constructor runs before SetupLogger, so anything logged through Log during
            // construction does not reach the updater's own logger.
            var program = new Program(args);
            program.SetupLogger();
            var hostBuilder = program.CreateHostBuilder(args);
            // Build runs the ConfigureServices callback, so a platform error raised there also
            // lands in the catch. Run then blocks until the host shuts down.
            hostBuilder.Build().Run();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception occured while starting host builder service");
            // A non-zero exit code marks the failed start for whatever launched the updater.
            Environment.ExitCode = -1;
        }
        finally
        {
            // Flushes buffered log events before the process ends.
            Log.CloseAndFlush();
        }
    }

    private static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
    {
        Log.Error(e.ExceptionObject as Exception, "Unhandled Exception occurred");
        // Ends the process at once with exit code -1, after the error has been logged.
        Environment.Exit(-1);
    }

    /// <summary>
    /// For example, ["--alpha", "extra", "-v"] becomes ["--alpha"], and an empty array gives an
    /// empty list.
    /// </summary>
    private static List<string> FilterCommandLineArgsForMode(string[] args)
    {
        // Filter out only the arguments that start with '--' as they are intended for setting the update mode
        return args.Where(arg => arg.StartsWith("--")).ToList();
    }

    private void SetupLogger()
    {
        // Installs the logger built in the constructor as the global Serilog logger. It must run
        // before CreateHostBuilder, whose first line logs through Log.
        Log.Logger = logger;
    }

    private IHostBuilder CreateHostBuilder(string[] args)
    {
        Log.Information("Starting Updater With Mode {0} in Enironment {1} with version {2}", updaterContextProvider.Mode, buildInfo.Environment, buildInfo.Version);

        // CreateDefaultBuilder sets up its usual configuration sources, and the loaded
        // configuration is added after them, so its values take precedence for any key present in
        // both.
        return Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((hostContext, configBuilder) =>
            {
                configBuilder.AddConfiguration(config);
            })
            .UseSerilog()
            .ConfigureServices((hostContext, services) =>
            {
                // Prebuilt objects are registered as singletons, so every consumer shares the same
                // instance created in the constructor.
                services.AddSingleton<IHttpHeadersRegistry>(httpHeadersRegistry);
                services.AddSingleton<IAppConfigManager>(appConfigManager);
                services.AddTransient<HttpHeaderHandler>();
                // Transient registration: each resolution builds a new CommonUtility from the
                // container's logger, the HTTP client factory and the shared app config manager.
                services.AddTransient<ICommonUtility>(provider => {
                    var logger = provider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CommonUtility>>();
                    var httpClientFactory = provider.GetRequiredService<IHttpClientFactory>();
                    var appConfigManager = provider.GetRequiredService<IAppConfigManager>();

                    return new CommonUtility(logger, httpClientFactory, appConfigManager);
                });
                // Clients named DEFAULT send each request through HttpHeaderHandler and use the
                // primary handler built by InitializeHelper.InitializeHttpClient. The plain
                // AddHttpClient call that follows registers the factory for other clients.
                services.AddHttpClient("DEFAULT")
                    .AddHttpMessageHandler<HttpHeaderHandler>()
                    .ConfigurePrimaryHttpMessageHandler(InitializeHelper.InitializeHttpClient);
                services.AddHttpClient();
                // AddSingleton with an instance registers that instance under the variable's
                // declared type, here IUserSettingsManager.
                services.AddSingleton(quaneroUserSettingsManager);
                services.AddSingleton(quaneroSystemSettingsManager);
                services.AddSingleton(pathHelper);
                // The same path helper object is also exposed under the ObleZo.Utilities
                // IPathHelper interface.
                services.AddSingleton<ObleZo.Utilities.Abstract.IPathHelper>(pathHelper);
                services.AddSingleton(processHelper);
                // Types registered by interface and class are constructed by the container on
                // first request and then shared.
                services.AddSingleton<IPubSubManager<string, Akka.Actor.IActorRef>, PubSubManager<string, Akka.Actor.IActorRef>>();
                services.AddSingleton<IActorPathHelper, ActorPathHelper>();
                services.AddSingleton<IActionActorWrapper, ActionActorWrapper>();
                services.AddSingleton(environmentWrapper);
                services.AddSingleton(updaterContextProvider);
                services.AddSingleton(systemInfo);
                services.AddSingleton(fileSystem);
                services.AddSingleton(environmentWrapper);
                services.AddSingleton(versionHelper);
                services.AddSingleton(buildInfo);
                services.AddSingleton(pListHelper);
                services.AddSingleton(sysUserInfo);
                services.AddSingleton(applicationComponentProvider);
                services.AddSingleton<IFileHelper, FileHelper>();
                services.AddSingleton<ICertificateValidator, CertificateValidator>();
                services.AddSingleton<ISocketOptions, SocketOptions>();
                services.AddSingleton<INamedPipeOptions, NamedPipeOptions>();
                services.AddSingleton<IGrpcChannelFactory, GrpcChannelFactory>();
                services.AddSingleton<Quanero.Sharable.SocketOptions.ISocketOptions, Quanero.Sharable.SocketOptions.SocketOptions>();
                services.AddSingleton<Quanero.Sharable.NamedPipeOptions.INamedPipeOptions, Quanero.Sharable.NamedPipeOptions.NamedPipeOptions>();
                services.AddSingleton<IGrpcConnectionOptionsProvider, GrpcConnectionOptionsProvider>();
                services.AddSingleton<IMFEPClient, MFEPClient>();
                services.AddSingleton<ITrayClient, TrayClient>();
                services.AddSingleton<IAssetDownload, AssetDownload>();
                services.AddSingleton<IFileSystemHelper, FileSystemHelper>();
                services.AddSingleton<IContentDispositionParser, ContentDispositionParser>();
                services.AddSingleton<IPath, PathWrapper>();
                services.AddSingleton<IStreamWrapper, StreamWrapper>();
                services.AddSingleton<ICryptoHashWrapperFactory, CryptoHashWrapperFactory>();
                services.AddSingleton<IUtility, Utility>();
                services.AddSingleton<IHttpClient, SystemNetHttpClient>();
                services.AddSingleton<IMfepCleanupHelper, MfepCleanupHelper>();
                services.AddSingleton<IEnvironmentExitHelper, EnvironmentExitHelper>();

                // The mode decides which hosted services are added, and these are the services
                // that Run starts.
                switch (systemInfo.Platform)
                {
                    case PLATFORM.MAC:
                        InitializeHelper.AddHostedServiceForMac(services, updaterContextProvider.Mode);
                        break;
                    case PLATFORM.WIN:
                        InitializeHelper.AddHostedServiceForWin(services, updaterContextProvider.Mode);
                        break;
                    default:
                        // This throw happens during Build inside Main's try, so an unsupported
                        // platform ends with exit code -1.
                        throw new PlatformNotSupportedException();
                }
            });
    }
}
