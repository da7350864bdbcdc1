/*
 * Bridges to a native uninstall library through P/Invoke and exposes managed methods that check
 * the OS is Windows before calling the matching native entry point. Int-returning exports count as
 * success when nonzero. String exports hand back a native pointer that is copied into a managed
 * string and then released with its matching free function. Every public method catches
 * exceptions, logs them and returns false or an empty string, so callers can tell that a call
 * failed only from the return value.
 */
using System.Runtime.InteropServices;

namespace ObleZo.UninstallerUI.Platforms.Windows;

/// <summary>
/// Wrapper class for WinUninstallerCore native library functionality
/// </summary>
public static class WinUninstallerCoreWrapper
{
    #region Native Function Imports
    /// <summary>
    /// All imports use Unicode marshaling, so string arguments pass as null-terminated UTF-16
    /// pointers; if the DLL cannot be found, the first call throws DllNotFoundException, which the
    /// calling wrapper method catches and turns into false or empty.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern int RegisterApplicationRestartNative([MarshalAs(UnmanagedType.LPWStr)] string pwzCommandline, uint dwFlags);

    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern int UninstallWindowsStoreAppNative([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);

    /// <summary>
    /// EntryPoint binds this import to the native export named InstallAppInstallerPackage, because
    /// the public wrapper below already uses that name with the same parameter list.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", EntryPoint = "InstallAppInstallerPackage", CharSet = CharSet.Unicode)]
    private static extern int InstallAppInstallerPackageNative([MarshalAs(UnmanagedType.LPWStr)] string packageUrl);

    /// <summary>
    /// A bool return is marshaled by default as a 4-byte Win32 BOOL; the pointer written to the out
    /// parameter must go back to FreePackageName once its string has been copied.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetCurrentPackageFullNameEx(out nint packageFullName);

    /// <summary>
    /// Expects exactly the pointer produced by GetCurrentPackageFullNameEx, freed once.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern void FreePackageName(nint packageFullName);

    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern int IsWindowsStoreAppNative();

    /// <summary>
    /// Its out pointer is released through FreePackageFamilyName in the same way.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetPackageFamilyNameEx(out nint packageFamilyName);

    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern void FreePackageFamilyName(nint packageFamilyName);

    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern int UninstallTraditionalAppNative([MarshalAs(UnmanagedType.LPWStr)] string appName);

    /// <summary>
    /// Shares its name with the public parameterless GetAppVersion, which is legal because the
    /// parameter lists differ; its pointer is released with FreeAppVersion.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetAppVersion(out nint version);

    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern void FreeAppVersion(nint version);

    /// <summary>
    /// A native call with no arguments; the wrapper reads any nonzero return as success.
    /// </summary>
    [DllImport("WinUninstallerCore.dll", CharSet = CharSet.Unicode)]
    private static extern int TestFunction();

    #endregion

    /// <summary>
    /// A null command line is marshaled as a null pointer, and flags default to 0; both are passed
    /// through unchanged, and the result is true only when the native call returns nonzero.
    /// </summary>
    public static bool RegisterApplicationRestart(string? commandLine = null, uint flags = 0)
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("RegisterApplicationRestart is only supported on Windows");
                return false;
            }

            Serilog.Log.Information("Registering application restart with command line: {CommandLine}, flags: {Flags}", commandLine, flags);
            var result = RegisterApplicationRestartNative(commandLine, flags);
            bool success = result != 0;

            if (success)
            {
                Serilog.Log.Information("Application restart registration successful");
            }
            else
            {
                Serilog.Log.Warning("Application restart registration failed");
            }

            return success;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error registering application restart");
            return false;
        }
    }

    /// <summary>
    /// The package name is passed through without checks; WinUninstaller calls this only after
    /// confirming the name is non-empty.
    /// </summary>
    public static bool UninstallWindowsStoreApp(string packageFullName)
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("UninstallWindowsStoreApp is only supported on Windows");
                return false;
            }

            Serilog.Log.Information("Attempting to uninstall Windows Store app: {PackageFullName}", packageFullName);
            var result = UninstallWindowsStoreAppNative(packageFullName);
            bool success = result != 0;

            if (success)
            {
                Serilog.Log.Information("Windows Store app uninstallation successful");
            }
            else
            {
                Serilog.Log.Warning("Windows Store app uninstallation failed");
            }

            return success;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error uninstalling Windows Store app");
            return false;
        }
    }

    /// <summary>
    /// Called by WindowsAppHandler after it has registered the restart and waited; the URL is
    /// passed to native code exactly as given, including null.
    /// </summary>
    public static bool InstallAppInstallerPackage(string packageUrl)
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("InstallAppInstallerPackage is only supported on Windows");
                return false;
            }

            Serilog.Log.Information("Installing app installer package from: {PackageUrl}", packageUrl);
            var result = InstallAppInstallerPackageNative(packageUrl);
            bool success = result != 0;

            if (success)
            {
                Serilog.Log.Information("App installer package installation successful");
            }
            else
            {
                Serilog.Log.Warning("App installer package installation failed");
            }

            return success;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error installing app installer package");
            return false;
        }
    }

    /// <summary>
    /// Returns a name only when the native call succeeds, hands back a non-zero pointer and the
    /// copied string is non-empty; every other case, including non-Windows and exceptions, yields
    /// string.Empty, never null.
    /// </summary>
    public static string GetCurrentPackageFullName()
    {
        try
        {
            Serilog.Log.Information("GetCurrentPackageFullName called");

            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("Not running on Windows, returning empty");
                return string.Empty;
            }

            Serilog.Log.Information("Calling GetCurrentPackageFullNameEx...");
            var success = GetCurrentPackageFullNameEx(out var ptr);
            Serilog.Log.Information("GetCurrentPackageFullNameEx result: {Success}, ptr: {Ptr}", success, ptr);

            // A success result that comes with a zero pointer skips both the copy and the free and
            // falls through to the warning.
            if (success && ptr != IntPtr.Zero)
            {
                var result = Marshal.PtrToStringUni(ptr) ?? string.Empty;
                Serilog.Log.Information("Package name from DLL: '{PackageName}'", result ?? "null");
                // The string is copied before this free, so the value returned does not depend on
                // the native buffer afterwards.
                FreePackageName(ptr);

                if (!string.IsNullOrEmpty(result))
                {
                    Serilog.Log.Information("Found package name: {PackageName}", result);
                    return result;
                }
            }

            Serilog.Log.Warning("Could not determine package name - GetCurrentPackageFullNameEx failed or returned empty");
            return string.Empty;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error getting current package full name");
            return string.Empty;
        }
    }

    /// <summary>
    /// Any nonzero native result means true; an error or a non-Windows run also returns false,
    /// which reads the same as an unpackaged answer.
    /// </summary>
    public static bool IsWindowsStoreApp()
    {
        try
        {
            Serilog.Log.Information("IsWindowsStoreApp called");

            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("Not running on Windows, returning false");
                return false;
            }

            Serilog.Log.Information("Calling IsWindowsStoreAppNative...");
            var result = IsWindowsStoreAppNative();
            var isStoreApp = result != 0;
            Serilog.Log.Information("IsWindowsStoreAppNative result: {Result}, isStoreApp: {IsStoreApp}", result, isStoreApp);
            return isStoreApp;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error checking if running as Windows Store app");
            return false;
        }
    }

    /// <summary>
    /// On non-Windows it returns empty without logging; otherwise it follows the same
    /// copy-then-free pattern as the package full name.
    /// </summary>
    public static string GetPackageFamilyName()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }

            // The free runs only when the native call reports success, and only after the copy.
            if (GetPackageFamilyNameEx(out var ptr))
            {
                var result = Marshal.PtrToStringUni(ptr) ?? string.Empty;
                FreePackageFamilyName(ptr);

                if (!string.IsNullOrEmpty(result))
                {
                    Serilog.Log.Information("Found package family name: {FamilyName}", result);
                    return result;
                }
            }

            Serilog.Log.Warning("Could not determine package family name");
            return string.Empty;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error getting package family name");
            return string.Empty;
        }
    }

    /// <summary>
    /// The name is passed to native code verbatim; WinUninstaller supplies a fixed app name here.
    /// </summary>
    public static bool UninstallTraditionalApp(string appName)
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("UninstallTraditionalApp is only supported on Windows");
                return false;
            }

            Serilog.Log.Information("Attempting to uninstall traditional app: {AppName}", appName);
            var result = UninstallTraditionalAppNative(appName);
            bool success = result != 0;

            if (success)
            {
                Serilog.Log.Information("Traditional app uninstallation successful");
            }
            else
            {
                Serilog.Log.Warning("Traditional app uninstallation failed");
            }

            return success;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error uninstalling traditional app");
            return false;
        }
    }

    /// <summary>
    /// Copies the version string, then releases the pointer with FreeAppVersion; an empty result
    /// means not found, failed, or not on Windows.
    /// </summary>
    public static string GetAppVersion()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }

            if (GetAppVersion(out var ptr))
            {
                var result = Marshal.PtrToStringUni(ptr) ?? string.Empty;
                FreeAppVersion(ptr);

                if (!string.IsNullOrEmpty(result))
                {
                    Serilog.Log.Information("Found app version: {Version}", result);
                    return result;
                }
            }

            Serilog.Log.Warning("Could not determine app version");
            return string.Empty;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error getting app version");
            return string.Empty;
        }
    }

    /// <summary>
    /// Makes one native call that exercises loading of the DLL; a missing library surfaces here as
    /// a caught exception and a false result instead of a crash.
    /// </summary>
    public static bool TestDllFunction()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                Serilog.Log.Warning("TestDllFunction is only supported on Windows");
                return false;
            }

            Serilog.Log.Information("Testing DLL function call...");
            var result = TestFunction();
            bool success = result != 0;
            Serilog.Log.Information("Test function result: {Result}", success);
            return success;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error testing DLL function");
            return false;
        }
    }
}
