/*
 * Sets up the Avalonia application once the framework has initialized. It fixes the process
 * culture to en-US, configures Serilog console and file logging, and loads configuration. It then
 * builds the dependency container that view models read through Services, resolves the UI locale,
 * and loads localized strings and a font resource. Only after all of that does it create the main
 * window. Steps that read earlier results depend on this order: the container needs the logger and
 * configuration, and the window comes last.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Serilog;
using Serilog.Events;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObleZo.UninstallerUI.GARRALORUtilities.AnalyticsHelper;
using Quanero.AnalyticsHttpClient;
using Quanero.Sharable.Common.DataModal.Analytics.Adobe;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;
using ObleZo.UninstallerUI.GARRALORUtilities.LocalizationHelper;
using ObleZo.UninstallerUI.Enums;
using Quanero.Sharable;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Interface;
using ObleZo.UninstallerUI.GARRALORUtilities.PathHelper;
using System.Globalization;

namespace ObleZo.UninstallerUI
{
    public class App : Application
    {
        /// <summary>
        /// The services the view models resolve (FeedbackViewModel), built at framework
        /// initialization.
        /// </summary>
        public static IServiceProvider Services { get; private set; }

        /// <summary>
        /// Parses case-insensitively and returns defaultValue when nothing matches, so "en" and
        /// "EN" give the same member. Enum.TryParse also accepts numeric text such as "3", even
        /// when no member has that value.
        /// </summary>
        private static TEnum ParseEnum<TEnum>(string value, TEnum defaultValue = default) where TEnum : struct
        {
            return Enum.TryParse(value, true, out TEnum result) ? result : defaultValue;
        }

        /// <summary>
        /// A locale set in configuration wins over the culture. An empty or missing setting falls
        /// back to the culture's two-letter language code, and any code with no matching member
        /// becomes EN.
        /// </summary>
        private static SUPPORTED_LOCALE GetLocale(IAppConfigManager configManager, CultureInfo culture)
        {
            string localeCode = configManager.GetLocaleConfig();
            if (string.IsNullOrEmpty(localeCode))
            {
                localeCode = culture.TwoLetterISOLanguageName;
            }
            return ParseEnum(localeCode, SUPPORTED_LOCALE.EN);
        }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            CultureInfo appCulture = new("en-US");
            // Captured before the override below, so GetLocale sees the user's own culture rather
            // than the forced en-US.
            CultureInfo originalCulture = CultureInfo.CurrentCulture;

            // Sets application culture.
            CultureInfo.CurrentCulture = appCulture;
            CultureInfo.CurrentUICulture = appCulture;
            // The DefaultThread settings make threads started later use en-US too, not just the
            // current thread.
            CultureInfo.DefaultThreadCurrentCulture = appCulture;
            CultureInfo.DefaultThreadCurrentUICulture = appCulture;

            // Get the App Data Path and create the appLog directory
            IBuildInfo buildInfo = new BuildInfo();
            ISystemInfo systemInfo = new SystemInfo();

            var pathHelperFactory = new PathHelperFactory(systemInfo, buildInfo);
            IPathHelper pathHelper = pathHelperFactory.Create();

            // Must run before BuildServices, because AddSerilog with no logger argument forwards
            // Microsoft logging to the static Log.Logger set here.
            InitializeLogging(pathHelper);

            // get Config manager
            ConfigurationHelper configHelper = new ConfigurationHelper(buildInfo, pathHelper, systemInfo);
            IConfiguration config = configHelper.GetConfig();
            IAppConfigManager configManager = new AppConfigManager(config);
            // Assigned before MainWindow is constructed, so views created by the window can
            // already resolve services.
            Services = BuildServices(config, configManager, buildInfo, systemInfo);

            // resolves locale from config
            SUPPORTED_LOCALE locale = GetLocale(configManager, originalCulture);

            Localization.LoadResources(locale);

            // Set font family based on locale
            string fontFamilyName = FontFamilyHelper.GetFontFamily(locale);
            // Only two resource keys are ever looked up: any helper result other than "TazuganeMT"
            // selects "HelveticaNowMT". If the lookup fails, selectedFont is null and that null is
            // stored in the resource.
            this.TryGetResource(fontFamilyName == "TazuganeMT" ? "TazuganeMT" : "HelveticaNowMT", null, out object? selectedFont);
            Resources["CurrentFontFamily"] = selectedFont;

            // Other lifetimes, such as single-view, get no window from this code.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainWindow();
            }

            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// The two analytics clients post to the endpoint URLs of the configuration
        /// (Analytics:Heap:Url, Analytics:Adobe:Url).
        /// </summary>
        private static IServiceProvider BuildServices(IConfiguration config, IAppConfigManager configManager,
                                                      IBuildInfo buildInfo, ISystemInfo systemInfo)
        {
            var services = new ServiceCollection();
            services.AddLogging(logging => logging.AddSerilog());
            services.AddSingleton(configManager);
            services.AddSingleton(buildInfo);
            services.AddSingleton(systemInfo);
            services.AddSingleton<IAdobeAnalyticsHelper, AdobeAnalyticsHelper>();
            // The configure delegate runs when a named client is created, so a missing or
            // malformed URL throws from new Uri at that point, not during startup.
            services.AddHttpClient("HEAP_ANALYTIC_CLIENT", client => client.BaseAddress = new Uri(config["Analytics:Heap:Url"]));
            services.AddHttpClient("ADOBE_ANALYTIC_CLIENT", client => client.BaseAddress = new Uri(config["Analytics:Adobe:Url"]));
            services.AddSingleton<IAnalyticsClient, AnalyticsClient>();
            return services.BuildServiceProvider();
        }

        private static void InitializeLogging(IPathHelper pathHelper)
        {
            string logPath = pathHelper.LogPath;
            string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.ffffff} [{ProcessId}] [{Level}] [{SourceContext}] {Indent:l}{Message:lj}{NewLine}{Exception}";

            // The file sink needs the folder to exist; an empty directory part (a bare file name)
            // skips creation.
            string? logDir = Path.GetDirectoryName(logPath);
            if (!string.IsNullOrEmpty(logDir) && !Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            // Debug and above go to both sinks. The file rolls daily and at 100 * 1024 * 1024 =
            // 104,857,600 bytes, and keeps 7 files. Shared lets several processes append to the
            // same file, and unbuffered writes each event immediately.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug().WriteTo.Console(
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
                )
                .WriteTo.File(
                    path: logPath,
                    restrictedToMinimumLevel: LogEventLevel.Debug,
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 7,
                    buffered: false,
                    fileSizeLimitBytes: 100 * 1024 * 1024,
                    outputTemplate: outputTemplate,
                    shared: true
                )
                .CreateLogger();
        }
    }
}
