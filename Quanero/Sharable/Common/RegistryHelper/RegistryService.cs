/*
 * Reads and writes named values under a registry key, opening the hive's default view on each call
 * and disposing both keys before returning.
 */
using Microsoft.Win32;

namespace Quanero.Sharable.Common.RegistryHelper;

/// <summary>
/// String values under a registry key (Windows only).
/// </summary>
public interface IRegistryService
{
    string GetValue(RegistryHive hive, string subKey, string name);

    void SetValue(RegistryHive hive, string subKey, string name, string value);
}

public class RegistryService : IRegistryService
{
    public string GetValue(RegistryHive hive, string subKey, string name)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.OpenSubKey(subKey);
        // A missing subkey or a missing value yields null rather than throwing.
        return key?.GetValue(name)?.ToString();
    }

    public void SetValue(RegistryHive hive, string subKey, string name, string value)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        // CreateSubKey opens the subkey or creates it when absent, so a first write succeeds on a
        // fresh machine.
        using var key = baseKey.CreateSubKey(subKey);
        key.SetValue(name, value);
    }
}
