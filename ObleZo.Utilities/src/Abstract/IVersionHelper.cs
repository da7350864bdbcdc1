namespace ObleZo.Utilities.Abstract;

/// <summary>
/// Reads the running application's version and orders two version strings.
/// </summary>
public interface IVersionHelper
{
    /// <summary>
    /// Returns the current application version.
    /// </summary>
    string GetCurrentAppVersion();

    /// <summary>
    /// Compares two version strings.
    /// </summary>
    int CompareAppVersion(string existingVersion, string availableVersion);
}
