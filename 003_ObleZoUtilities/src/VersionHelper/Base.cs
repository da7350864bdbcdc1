using System.Text.RegularExpressions;
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities.VersionHelper;

public abstract class Base : IVersionHelper
{
    public abstract string GetCurrentAppVersion();

    public int CompareAppVersion(string existingVersion, string availableVersion)
    {
        var existingVersionId = GetVersionId(existingVersion);
        var availableVersionId = GetVersionId(availableVersion);

        if (existingVersionId == availableVersionId)
        {
            return 0;
        }

        return existingVersionId < availableVersionId ? -1 : 1;
    }

    // Removes all non-numeric characters from the version and reads the rest as an integer.
    // For example, 2.5.17.110 becomes 2517110.
    private static int GetVersionId(string version)
    {
        var numericversion = Regex.Replace(version, @"[^0-9]", "");
        // Throws on versions with no digits, or on more digits than an int holds.
        return int.Parse(numericversion);
    }
}
