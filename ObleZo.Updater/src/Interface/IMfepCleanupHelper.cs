namespace ObleZo.Updater.Interface
{
    public interface IMfepCleanupHelper
    {
        /// <summary>Asks the elevation provider to clean up before an install; true when it reports no error.</summary>
        Task<bool> PerformMFEPCleanup();
    }
}
