using ObleZo.Utilities.Abstract;

namespace ObleZo.ElevationProvider.Abstracts
{
    public interface IElevationProviderPathHelper : ObleZo.Utilities.Abstract.IPathHelper
    {
        /// <summary>
        /// Member name kept as spelled; renaming it breaks every implementer.
        /// </summary>
        string UpadaterPreferencesPlistFilePath { get; }

        string PkgPath { get; }
    }
}
