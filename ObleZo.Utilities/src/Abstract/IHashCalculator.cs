/*
 * Contract that turns one input string into a hash string.
 */
namespace ObleZo.Utilities.Abstract
{
    public interface IHashCalculator
    {
        string ComputeHash(string input);
    }
}
