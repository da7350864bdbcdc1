/*
 * Uninstalls the Windows app through the native wrapper. When a package full name is found it
 * removes the packaged app; otherwise it falls back to uninstalling a classic install by a fixed
 * name. The wrapper reports failure as false or an empty string; this class turns a false result
 * into an exception, which is logged and rethrown.
 */
using Serilog;

namespace ObleZo.UninstallerUI.Platforms.Windows;

public class WinUninstaller : IWinUninstaller
{
    /// <summary>
    /// The wrapper returns string.Empty rather than null when no package is found, when the lookup
    /// fails or when not on Windows, so callers only need an emptiness check.
    /// </summary>
    public string GetPackageFullName()
    {
        Log.Information("GetPackageFullName called");
        var packageFullName = WinUninstallerCoreWrapper.GetCurrentPackageFullName();
        Log.Information("GetPackageFullName result: '{Result}'", packageFullName ?? "null");
        return packageFullName;
    }

    public void UninstallApp()
    {
        try
        {
            // Check if running as Windows Store app
            bool isStoreApp = WinUninstallerCoreWrapper.IsWindowsStoreApp();
            // The store-app flag is only logged; the branch below is chosen by whether a package
            // name was found.
            Log.Information("Is Windows Store App: {IsStoreApp}", isStoreApp);

            // Get package name
            string packageFullName = GetPackageFullName();
            Log.Information("Uninstalling Windows package: {PackageFullName}", packageFullName);

            // A packaged run with a name uninstalls that package, while an empty name, as on an
            // unpackaged run or after any lookup error, takes the classic path.
            if (!string.IsNullOrEmpty(packageFullName))
            {
                Log.Information("Using Windows Store app uninstallation path");
                // Use native DLL for uninstallation
                bool success = WinUninstallerCoreWrapper.UninstallWindowsStoreApp(packageFullName);

                if (!success)
                {
                    // The wrapper signals a native failure with false instead of an exception, so
                    // the failure is raised here.
                    throw new Exception("Failed to uninstall Windows Store app");
                }
            }
            else
            {
                Log.Warning("No package name found, attempting alternative uninstallation method");
                UninstallTraditionalApp();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error during Windows app uninstallation");
            throw;
        }
    }

    /// <summary>
    /// Uninstalls the classic install registered under the fixed name "ObleZo"; a false result
    /// becomes an exception.
    /// </summary>
    private static void UninstallTraditionalApp()
    {
        try
        {
            Log.Information("Attempting traditional Windows app uninstallation");

            // Test if DLL is working at all
            Log.Information("Testing DLL functionality...");
            var testResult = WinUninstallerCoreWrapper.TestDllFunction();
            // The test result is only logged; a false result does not stop the uninstall attempt
            // that follows.
            Log.Information("DLL test result: {TestResult}", testResult);

            // Try native uninstallation
            bool success = WinUninstallerCoreWrapper.UninstallTraditionalApp("ObleZo");

            if (!success)
            {
                throw new Exception("Failed to uninstall traditional Windows app");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error during traditional app uninstallation");
            // Rethrown into UninstallApp's catch, so the failure is logged a second time there
            // before it reaches the caller.
            throw;
        }
    }
}
