/*
 * Holds a memento that Replace sets and Peek reads, possibly null.
 */
namespace ObleZo.Utilities.Memento;

public interface ICareTaker
{
    void Replace(IMemento memento);
    IMemento? Peek();
    void Reset();
}
