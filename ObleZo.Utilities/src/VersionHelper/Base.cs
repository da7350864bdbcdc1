using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities.VersionHelper;

public abstract class Base : IVersionHelper
{
    public abstract string GetCurrentAppVersion();

    public int CompareAppVersion(string existingVersion, string availableVersion)
    {
        // Compared part by part, so 2.5.17.110 is older than 2.6.0.5. Throws on text that is not
        // a version.
        var existing = new Version(existingVersion);
        var available = new Version(availableVersion);
        return Math.Sign(existing.CompareTo(available));
    }
}
