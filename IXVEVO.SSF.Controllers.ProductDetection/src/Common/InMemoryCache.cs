using System.Collections.Concurrent;

namespace IXVEVO.SSF.Common
{
    /// <summary>The service's cache, shared by all requests and written from the detector's thread.</summary>
    public class InMemoryCache<T> : ICache<T>
    {
        private readonly ConcurrentDictionary<string, T> _items = new ConcurrentDictionary<string, T>();

        public T Get(string key)
        {
            _items.TryGetValue(key, out T value);
            return value;
        }

        public void Set(string key, T value)
        {
            _items[key] = value;
        }
    }
}
