/*
 * Generic contract that keeps subscribers under keys: add or remove one subscriber per key, and
 * list a key's subscribers or all keys.
 */
namespace ObleZo.Utilities.Abstract
{
    public interface IPubSubManager<K, V>
    {
        void AddSubscriber(K key, V subscriber);

        void DeleteSubscriber(K key, V subscriber);

        V[] GetSubscribersList(K key);

        K[] GetSubscribedKeys();
    }
} // namespace ObleZo.Utilities.Abstract
