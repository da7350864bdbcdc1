namespace ObleZo.ElevationProvider.Abstracts
{
    public interface IElevationProviderPathHelperFactory
    {
        /// <summary>
        /// Returns the helper for this service's own paths; the second method returns the Quanero one.
        /// </summary>
        IElevationProviderPathHelper Create();
        Quanero.Sharable.Common.Interface.IPathHelper CreateQuaneroPathHelper();
    }
}
