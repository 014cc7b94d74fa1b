// Stand-in for the game's IL2CPP copy of the .NET base library (Il2CppSystem): thin wrappers over
// the .NET collections, each an object with its own Pointer.
using Il2CppInterop.Runtime.InteropTypes;
using Sys = System.Collections.Generic;

namespace Il2CppSystem
{
    /// <summary>A value that may be absent; the mod only passes an absent one.</summary>
    public struct Nullable<T> where T : struct;
}

namespace Il2CppSystem.Collections.Generic
{
    public interface ICollection<T> : Sys.IEnumerable<T>
    {
        int Count { get; }

        bool Contains(T item);
    }

    public class List<T> : Il2CppObjectBase, ICollection<T>, Sys.ICollection<T>
    {
        /// <summary>
        /// Items sit in this managed System list, while the game's IL2CPP List keeps its items in
        /// native IL2CPP memory reached through the object's Pointer.
        /// </summary>
        private readonly Sys.List<T> _items;

        public List() => _items = [];

        public List(Sys.IEnumerable<T> items) => _items = [.. items];

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index] { get => _items[index]; set => _items[index] = value; }

        public void Add(T item) => _items.Add(item);

        public bool Remove(T item) => _items.Remove(item);

        public void Clear() => _items.Clear();

        public bool Contains(T item) => _items.Contains(item);

        public void CopyTo(T[] array, int index) => _items.CopyTo(array, index);

        public Sys.IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Dictionary<TKey, TValue> : Il2CppObjectBase, Sys.IDictionary<TKey, TValue> where TKey : notnull
    {
        private readonly Sys.Dictionary<TKey, TValue> _items = [];

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public TValue this[TKey key] { get => _items[key]; set => _items[key] = value; }

        public Sys.ICollection<TKey> Keys => _items.Keys;

        public Sys.ICollection<TValue> Values => _items.Values;

        public void Add(TKey key, TValue value) => _items.Add(key, value);

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public bool Remove(TKey key) => _items.Remove(key);

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value!);

        public void Clear() => _items.Clear();

        void Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>.Add(Sys.KeyValuePair<TKey, TValue> item) => _items.Add(item.Key, item.Value);

        bool Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>.Contains(Sys.KeyValuePair<TKey, TValue> item) => ((Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>)_items).Contains(item);

        void Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>.CopyTo(Sys.KeyValuePair<TKey, TValue>[] array, int index) => ((Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>)_items).CopyTo(array, index);

        bool Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>.Remove(Sys.KeyValuePair<TKey, TValue> item) => ((Sys.ICollection<Sys.KeyValuePair<TKey, TValue>>)_items).Remove(item);

        public Sys.IEnumerator<Sys.KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
