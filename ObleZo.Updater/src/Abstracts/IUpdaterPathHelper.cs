namespace ObleZo.Updater.Abstracts
{
    /// <summary>
    /// The updater's folders; Program registers it under ObleZo.Utilities.Abstract.IPathHelper too.
    /// </summary>
    public interface IUpdaterPathHelper : ObleZo.Utilities.Abstract.IPathHelper
    {
    }
}
