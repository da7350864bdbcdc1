namespace Quanero.Sharable.Common.DataModal.Configurations.Public
{
    /// <summary>
    /// Represents the public configuration model deserialized from the JSON.
    /// This class is primarily used by the service to load and provide configuration values.
    /// </summary>
    public class PublicConfig
    {
        /// <summary>
        /// Gets the logger configuration settings.
        /// </summary>
        public PublicLoggerConfig? Logger { get; }

        /// <summary>
        /// Gets the consistency check configuration settings.
        /// </summary>
        public PublicConsistencyConfig? Consistency { get; }

        /// <summary>
        /// Gets the application metadata.
        /// </summary>
        public PublicApplicationConfig? Application { get; }

        /// <summary>
        /// Initializes a new instance of the PublicConfig.
        /// Because the constructor parameter are nullable, the JSON deserializer will not throw an error when field are missing from the JSON config file.
        /// </summary>
        /// <param name="logger">The logger configuration, or null to use default values.</param>
        /// <param name="consistency">The consistency configuration, or null to use default values.</param>
        /// <param name="application">The application configuration, or null to use default values.</param>
        public PublicConfig(PublicLoggerConfig? logger = null,
                           PublicConsistencyConfig? consistency = null,
                           PublicApplicationConfig? application = null)
        {
            // Values are stored as given, nulls included, and this class resolves no defaults, so
            // every consumer must handle a missing section. Because the properties are get-only,
            // Newtonsoft.Json fills them through this constructor by matching parameter names to
            // JSON keys case-insensitively. Renaming a parameter leaves that value null.
            Logger = logger;
            Consistency = consistency;
            Application = application;
        }
    }

    /// <summary>
    /// Represents the application configuration.
    /// </summary>
    public class PublicApplicationConfig
    {
        /// <summary>
        /// Gets the string resource locale (ISO 639-2 three-letter code).
        /// </summary>
        public string? Locale { get; }

        /// <summary>
        /// Initializes a new instance of the PublicApplicationConfig.
        /// </summary>
        /// <param name="locale">The application locale, or null to use default value.</param>
        public PublicApplicationConfig(string? locale = null)
        {
            // The locale is not checked here, and any string, including one that is not a
            // three-letter code, is stored unchanged.
            Locale = locale;
        }
    }

    /// <summary>
    /// Represents the logger configuration.
    /// </summary>
    public class PublicLoggerConfig
    {
        /// <summary>
        /// Gets the file log level.
        /// </summary>
        public string? FileLogLevel { get; }

        /// <summary>
        /// Gets the Sentry log level.
        /// </summary>
        public string? SentryLogLevel { get; }

        /// <summary>
        /// Gets the DataDog log level.
        /// </summary>
        public string? DataDogLogLevel { get; }

        /// <summary>
        /// Gets whether remote logging is enabled.
        /// </summary>
        public bool? EnableRemoteLogging { get; }

        /// <summary>
        /// Gets whether performance logging is enabled.
        /// </summary>
        public bool? EnablePerformanceLogging { get; }

        /// <summary>
        /// Initializes a new instance of the PublicLoggerConfig.
        /// </summary>
        /// <param name="fileLogLevel">The file log level, or null to use default value.</param>
        /// <param name="sentryLogLevel">The Sentry log level, or null to use default value.</param>
        /// <param name="dataDogLogLevel">The DataDog log level, or null to use default value.</param>
        /// <param name="enableRemoteLogging">Whether remote logging is enabled, or null to use default value.</param>
        /// <param name="enablePerformanceLogging">Whether performance logging is enabled, or null to use default value.</param>
        public PublicLoggerConfig(string? fileLogLevel = null,
                                 string? sentryLogLevel = null,
                                 string? dataDogLogLevel = null,
                                 bool? enableRemoteLogging = null,
                                 bool? enablePerformanceLogging = null)
        {
            // Level names stay raw strings with no parsing or validation here, so a misspelled
            // level is kept as written.
            FileLogLevel = fileLogLevel;
            SentryLogLevel = sentryLogLevel;
            DataDogLogLevel = dataDogLogLevel;
            // Nullable flags keep an absent key apart from an explicit false, which a plain bool
            // would merge.
            EnableRemoteLogging = enableRemoteLogging;
            EnablePerformanceLogging = enablePerformanceLogging;
        }
    }

    /// <summary>
    /// Represents the consistency configuration.
    /// </summary>
    public class PublicConsistencyConfig
    {
        /// <summary>
        /// Gets the initial delay in seconds.
        /// </summary>
        public int? InitialDelayInSec { get; }

        /// <summary>
        /// Gets the consistency check interval in seconds.
        /// </summary>
        public int? IntervalInSec { get; }

        /// <summary>
        /// Initializes a new instance of the PublicConsistencyConfig.
        /// </summary>
        /// <param name="initialDelayInSec">The initial delay in seconds, or null to use default value.</param>
        /// <param name="intervalInSec">The consistency check interval in seconds, or null to use default value.</param>
        public PublicConsistencyConfig(int? initialDelayInSec = null,
                                      int? intervalInSec = null)
        {
            // There is no range check, so zero or negative seconds pass through unchanged.
            InitialDelayInSec = initialDelayInSec;
            IntervalInSec = intervalInSec;
        }
    }

    /// <summary>
    /// Represents the Thin Client configuration model deserialized from the JSON.
    /// This class is primarily used by the service to load and provide configuration values.
    /// </summary>
    public class ThinClientConfig
    {
        /// <summary>
        /// Gets a value indicating whether automatic font installation is allowed.
        /// Default is true.
        /// </summary>
        public bool IsInstallAllowed { get; }

        /// <summary>
        /// Gets the token for indirect font activation.
        /// </summary>
        public string Token { get; }

        /// <summary>
        /// Gets the target font download directory.
        /// </summary>
        public string DownloadFolder { get; }

        /// <summary>
        /// Initializes a new instance of ThinClientConfig.
        /// </summary>
        /// <param name="isInstallAllowed">Whether font installation is allowed, or null to use default value (true).</param>
        /// <param name="token">The token for indirect font activation, or null to use default value.</param>
        /// <param name="downloadFolder">The download folder path, or null to use default value.</param>
        public ThinClientConfig(bool? isInstallAllowed = null,
                               string? token = null,
                               string? downloadFolder = null)
        {
            // Unlike the Public models, this class applies its defaults itself, so its properties
            // are never null. Only a missing or null value becomes true, and an explicit false
            // from the JSON is kept.
            IsInstallAllowed = isInstallAllowed ?? true;
            // A missing token and an explicit empty string end up identical, so callers cannot
            // tell whether the key was present.
            Token = token ?? string.Empty;
            // The folder path is stored without checking that it exists or is well formed.
            DownloadFolder = downloadFolder ?? string.Empty;
        }
    }
}
