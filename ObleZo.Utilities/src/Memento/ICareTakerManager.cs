/*
 * Creates a caretaker for a given string id through its single method.
 */
namespace ObleZo.Utilities.Memento;

public interface ICareTakerManager
{
    ICareTaker Create(string id);
}
