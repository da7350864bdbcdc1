/*
 * Contract for building the generic host from command-line arguments, with a logger supplied by
 * the caller.
 */
#region Assembly Import

using Microsoft.Extensions.Hosting;

#endregion

namespace ObleZo.Updater
{
    public interface IHostBuilderHelper
    {
        #region Public Method(s)
        IHostBuilder CreateHostBuilder(string[] args, Microsoft.Extensions.Logging.ILogger commonLogger);
        #endregion
    }
}
