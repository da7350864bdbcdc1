namespace ObleZo.Utilities.Memento;

/// <summary>
/// A snapshot kept by a caretaker; what it holds is the originator's own business.
/// </summary>
public interface IMemento
{
}
