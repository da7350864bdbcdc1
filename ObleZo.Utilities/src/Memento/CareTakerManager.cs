/*
 * Returns one shared CareTaker for each id. It creates the CareTaker on the first request, and
 * every later call with the same id gets that same instance.
 */
using System.Collections.Generic;

namespace ObleZo.Utilities.Memento
{
    public class CareTakerManager : ICareTakerManager
    {
        private readonly IDictionary<string, ICareTaker> careTakerMap = new Dictionary<string, ICareTaker>();

        public ICareTaker Create(string id)
        {
            if (careTakerMap.ContainsKey(id))
                return careTakerMap[id];

            return careTakerMap[id] = new CareTaker();
        }
    }
}
