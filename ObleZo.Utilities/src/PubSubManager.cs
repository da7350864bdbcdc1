/*
 * Keeps, for each key, an array of distinct subscribers. Each change swaps in a new array, and a
 * key is dropped once its last subscriber goes, so GetSubscribedKeys lists only keys that have
 * subscribers.
 */
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities;

public class PubSubManager<K, V> : IPubSubManager<K, V>
{
    private readonly IDictionary<K, V[]> subscribersMap = new Dictionary<K, V[]>();

    public void AddSubscriber(K key, V subscriber)
    {
        var subscribers = GetSubscribersList(key);

        // Union skips a subscriber already present under the key, so adding the same one twice
        // stores it once.
        subscribersMap[key] = subscribers.Union(new[] { subscriber }).ToArray();
    }

    public void DeleteSubscriber(K key, V subscriber)
    {
        var subscribers = GetSubscribersList(key);
        if (subscribers.Length == 0)
            return;

        subscribersMap[key] = subscribers.Where(sub => !sub.Equals(subscriber)).ToArray();

        if (subscribersMap[key].Length == 0)
            subscribersMap.Remove(key);
    }

    public V[] GetSubscribersList(K key)
    {
        if (!subscribersMap.ContainsKey(key))
            return Array.Empty<V>();

        return subscribersMap[key];
    }

    public K[] GetSubscribedKeys() => subscribersMap.Keys.ToArray();
}
