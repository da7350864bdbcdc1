/*
 * Contract that builds the updater's path helper and, separately, a path helper of the Quanero
 * shared interface.
 */
using Microsoft.Extensions.Configuration;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Updater.Abstracts
{
    public interface IUpdaterPathHelperFactory
    {
        IUpdaterPathHelper Create();

        Quanero.Sharable.Common.Interface.IPathHelper CreateQuaneroPathHelper();
    }
}
