/*
 * An immutable pair of a component enum value and an optional version string. RealmInstalledReport
 * copies it into storage and keeps the enum as its name text.
 */
using Quanero.Sharable.ApplicationComponentProvider;

namespace ObleZo.Utilities.Model
{
    public class InstalledReport
    {
        public ApplicationComponent AppName { get; }
        public string? Version { get; }

        public InstalledReport(ApplicationComponent appName, string? version)
        {
            AppName = appName;
            Version = version;
        }
    }
}
