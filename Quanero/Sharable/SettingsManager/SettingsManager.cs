/*
 * Gives the user and the machine each a key-value settings store behind ISettingsManager, chosen
 * per platform by SettingsManagerFactory. Both managers only pass calls through to
 * IRegistryService or IPListHelper, with the location fixed at construction. Any platform other
 * than WIN is treated as Mac, and each factory call builds a new manager.
 */
using Microsoft.Win32;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Quanero.Sharable.Common.RegistryHelper;

namespace Quanero.Sharable.SettingsManager;

public interface ISettingsManager
{
    /// <summary>The stored value, or null when the key is not set.</summary>
    string Get(string key);

    void Set(Dictionary<string, string> settings);
}

/// <summary>Settings of the current user.</summary>
public interface IUserSettingsManager : ISettingsManager
{
}

/// <summary>Settings of the whole machine.</summary>
public interface ISystemSettingsManager : ISettingsManager
{
}

/// <summary>
/// Mac keeps the settings in a preferences plist (the user's and the machine's); Windows in the
/// registry (HKCU and HKLM).
/// </summary>
public class SettingsManagerFactory(ISystemInfo systemInfo, IPListHelper pListHelper, IBuildInfo buildInfo, IRegistryService registryService)
{
    public const string PreferencesFileName = "com.vallania.fonts.plist";

    public IUserSettingsManager CreateUserSettingsManager() => systemInfo.Platform == PLATFORM.WIN
        ? new RegistrySettingsManager(registryService, RegistryHive.CurrentUser, RegistryKeyPath)
        : new PlistSettingsManager(pListHelper,
            Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Preferences", PreferencesFileName));

    public ISystemSettingsManager CreateSystemSettingsManager() => systemInfo.Platform == PLATFORM.WIN
        ? new RegistrySettingsManager(registryService, RegistryHive.LocalMachine, RegistryKeyPath)
        : new PlistSettingsManager(pListHelper, Path.Join("/Library", "Preferences", PreferencesFileName));

    /// <summary>
    /// E.g. an ApplicationName of App gives SOFTWARE\App, the same subkey in HKCU and HKLM.
    /// </summary>
    private string RegistryKeyPath => $@"SOFTWARE\{buildInfo.ApplicationName}";
}

/// <summary>
/// Implements both interfaces, so one class serves the user store and the machine store; only the
/// file path differs.
/// </summary>
public class PlistSettingsManager(IPListHelper pListHelper, string filePath) : IUserSettingsManager, ISystemSettingsManager
{
    public string Get(string key) => pListHelper.Read(key, filePath);

    public void Set(Dictionary<string, string> settings) => pListHelper.Save(settings, filePath);
}

public class RegistrySettingsManager(IRegistryService registryService, RegistryHive hive, string subKey) : IUserSettingsManager, ISystemSettingsManager
{
    public string Get(string key) => registryService.GetValue(hive, subKey, key);

    public void Set(Dictionary<string, string> settings)
    {
        // Values are written one at a time, so a failure partway leaves the earlier keys written;
        // an empty dictionary writes nothing.
        foreach (var (key, value) in settings)
            registryService.SetValue(hive, subKey, key, value);
    }
}
