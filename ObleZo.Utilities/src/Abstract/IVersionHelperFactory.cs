/*
 * Factory producing IVersionHelper instances through its single Create method.
 */
namespace ObleZo.Utilities.Abstract;

public interface IVersionHelperFactory
{
    IVersionHelper Create();
}
