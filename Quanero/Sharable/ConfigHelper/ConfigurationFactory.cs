/*
 * Builds configuration by layering sources through builders made by IConfigHelper, reading files
 * through IFileSystem. GetConfig merges two embedded JSON resources, located by AddEmbeddedJson,
 * into an intermediate configuration. It then lifts only that configuration's Common and platform
 * sections into the final builder, so keys outside those sections are dropped and the section
 * names vanish from key paths. GetAdminConfigDict turns an optional admin config.json into two
 * boolean strings, and on any exception it contributes nothing.
 */
using System.IO.Abstractions;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Quanero.Sharable.Common.DataModal.Configurations.Public;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.ConfigHelper;

public interface IConfigHelper
{
    IConfigurationBuilder CreateBuilder();
}

public class ConfigHelper(Func<IConfigurationBuilder> builderFactory) : IConfigHelper
{
    /// <summary>
    /// Each call invokes the factory, so whether builders are fresh or shared depends on the
    /// delegate supplied.
    /// </summary>
    public IConfigurationBuilder CreateBuilder() => builderFactory();
}

/// <summary>
/// Builds a program's configuration. Sources added later override earlier ones for the same key:
/// the embedded "&lt;prefix&gt;.EmbeddedConfiguration.json" (section Common, then the platform's
/// section Mac or Win), the environment's embedded file, the user's config.json, the admin
/// analytics switches, and the log path, which always wins.
/// </summary>
public class ConfigurationFactory(IPathHelper pathHelper, ISystemInfo systemInfo, IBuildInfo buildInfo, IConfigHelper configHelper, IFileSystem fileSystem)
{
    public IConfiguration GetConfig(string resourcePrefix)
    {
        var embeddedBuilder = configHelper.CreateBuilder();
        AddEmbeddedJson(embeddedBuilder, $"{resourcePrefix}.EmbeddedConfiguration.json");
        // The environment enum's name is lowercased before it goes into the resource name; a
        // resource that no loaded assembly lists is skipped.
        AddEmbeddedJson(embeddedBuilder, $"{resourcePrefix}.EmbeddedConfiguration.{buildInfo.Environment.ToString().ToLower()}.json");
        var embeddedConfig = embeddedBuilder.Build();

        // A section keeps its keys but loses its prefix here, e.g. Common:Logger:Level becomes
        // Logger:Level; the platform section comes second, so it wins for a key both define, and
        // any platform other than WIN reads the Mac section.
        var builder = configHelper.CreateBuilder()
            .AddConfiguration(embeddedConfig.GetSection("Common"))
            .AddConfiguration(embeddedConfig.GetSection(systemInfo.Platform == PLATFORM.WIN ? "Win" : "Mac"));

        var userConfigPath = Path.Combine(pathHelper.ConfigPath, "config.json");
        // The user file is read whole into a MemoryStream through IFileSystem; when it is absent,
        // no user layer is added.
        if (fileSystem.File.Exists(userConfigPath))
            builder.AddJsonStream(new MemoryStream(fileSystem.File.ReadAllBytes(userConfigPath)));

        return builder
            .AddInMemoryCollection(GetAdminConfigDict())
            .AddInMemoryCollection(new Dictionary<string, string> { { "Logger:Path", pathHelper.LogPath } })
            .Build();
    }

    private IDictionary<string, string> GetAdminConfigDict()
    {
        try
        {
            var adminConfigPath = Path.Combine(pathHelper.AdminConfigPath, "config.json");
            AdminConfig adminConfigObj = null;
            if (fileSystem.File.Exists(adminConfigPath))
            {
                adminConfigObj = configHelper.CreateBuilder()
                    .AddJsonStream(new MemoryStream(fileSystem.File.ReadAllBytes(adminConfigPath)))
                    .Build().Get<AdminConfig>();
            }

            // Each missing level counts as enabled; a false at RemoteTracking.All or
            // Analytics.All turns off both Heap and Adobe.
            bool allowRemoteConn = adminConfigObj?.RemoteTracking?.All ?? true;
            bool isAnalyticsEnabled = allowRemoteConn && (adminConfigObj?.RemoteTracking?.Analytics?.All ?? true);
            // E.g. with RemoteTracking.All unset, Analytics.All unset and Heap false,
            // isAnalyticsEnabled stays true, Heap becomes false and Adobe stays true.
            bool isHeapEnabled = isAnalyticsEnabled && (adminConfigObj?.RemoteTracking?.Analytics?.Heap ?? true);
            bool isAdobeEnabled = isAnalyticsEnabled && (adminConfigObj?.RemoteTracking?.Analytics?.Adobe ?? true);

            // After a successful read both keys are always present, as "True" or "False" from
            // bool.ToString.
            return new Dictionary<string, string>
            {
                { "Analytics:Heap:IsEnabled", isHeapEnabled.ToString() },
                { "Analytics:Adobe:IsEnabled", isAdobeEnabled.ToString() },
            };
        }
        catch (Exception e)
        {
            // Any failure, such as malformed admin JSON, drops both keys, so the earlier layers
            // alone decide them.
            Console.WriteLine($"Error while getting admin config dict: {e.Message}");
            return new Dictionary<string, string>();
        }
    }

    private static void AddEmbeddedJson(IConfigurationBuilder builder, string resourceName)
    {
        // The resource lives in the program's own assembly, whatever its file name.
        var assembly = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
        // Only assemblies already loaded are searched; when none lists the name, assembly is null
        // and the resource is skipped.
        using var stream = assembly?.GetManifestResourceStream(resourceName);
        if (stream == null)
            return;
        // The resource is copied because the stream is disposed when this method returns, while
        // the builder reads its JSON stream later, at Build; rewinding to 0 makes that read start
        // at the top.
        var memory = new MemoryStream();
        stream.CopyTo(memory);
        memory.Position = 0;
        builder.AddJsonStream(memory);
    }
}
