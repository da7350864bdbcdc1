/*
 * Keeps at most one memento. Replace pops the top entry before it pushes the new one, so the stack
 * never grows past one item. Peek returns null when the stack is empty, and Reset empties it.
 */
using System.Collections.Generic;

namespace ObleZo.Utilities.Memento
{
    public class CareTaker : ICareTaker
    {
        private readonly Stack<IMemento> history = new Stack<IMemento>();

        public void Replace(IMemento memento)
        {
            if (history.Count > 0)
            {
                history.Pop();
                history.Push(memento);
            }
            else
                history.Push(memento);
        }

        public IMemento? Peek()
        {
            if (history.Count > 0)
                return history.Peek();
            return null;
        }

        public void Reset()
        {
            history.Clear();
        }
    }
}
