using Microsoft.Extensions.Configuration;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.SettingsManager;
using Serilog;

namespace Quanero.Sharable.Common.Logger;

/// <summary>
/// The person using the program, as far as the logs tell of them.
/// </summary>
public class UserInfo
{
    public string UserName { get; set; } = Environment.UserName;
}

public interface IUserInstallationIdProvider
{
    string GetInstallationId();
}

/// <summary>
/// An id of this installation, made once and kept in the user settings.
/// </summary>
public class UserInstallationIdProvider(IUserSettingsManager settingsManager) : IUserInstallationIdProvider
{
    private const string InstallationIdKey = "InstallationId";

    public string GetInstallationId()
    {
        var id = settingsManager.Get(InstallationIdKey);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString();
            settingsManager.Set(new Dictionary<string, string> { { InstallationIdKey, id } });
        }
        return id;
    }
}

/// <summary>
/// A Serilog logger writing to the console and to the file at Logger:Path.
/// </summary>
public class QuaneroLoggerFactory(IConfiguration config, IBuildInfo buildInfo, ISystemInfo systemInfo,
    IUserInstallationIdProvider installationIdProvider, UserInfo userInfo)
{
    public ILogger GetLogger()
    {
        const string template = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}";
        var configuration = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .Enrich.WithProperty("Application", buildInfo.Name)
            .Enrich.WithProperty("Version", buildInfo.Version)
            .Enrich.WithProperty("Platform", systemInfo.Platform)
            .Enrich.WithProperty("InstallationId", installationIdProvider.GetInstallationId())
            .Enrich.WithProperty("User", userInfo.UserName)
            .WriteTo.Console(outputTemplate: template);

        var path = config["Logger:Path"];
        if (!string.IsNullOrEmpty(path))
            configuration.WriteTo.File(path, outputTemplate: template, shared: true);
        return configuration.CreateLogger();
    }
}
