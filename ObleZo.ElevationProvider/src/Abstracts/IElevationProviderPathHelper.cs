/*
 * Extends the shared path helper contract with two read-only paths: an updater preferences plist
 * and a package.
 */
using ObleZo.Utilities.Abstract;

namespace ObleZo.ElevationProvider.Abstracts
{
    public interface IElevationProviderPathHelper : ObleZo.Utilities.Abstract.IPathHelper
    {
        string UpdaterPreferencesPlistFilePath { get; }

        string PkgPath { get; }
    }
}
