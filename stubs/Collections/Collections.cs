// Stand-in for Unity.Collections: native containers backed by managed collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections;

public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyAttribute : Attribute { }

public struct NativeArray<T> : IEnumerable<T>, IDisposable
{
    private readonly T[] items;
    public NativeArray(T[] items) { this.items = items; }
    public int Length => items.Length;
    public T this[int index] => items[index];
    public void Dispose() { }
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}

public struct NativeList<T> : IEnumerable<T>, IDisposable
{
    private readonly List<T> items;
    public NativeList(Allocator allocator) { items = new List<T>(); }
    public int Length => items.Count;
    public void Add(in T item) => items.Add(item);
    public void Dispose() { }
    public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}

public class NativeParallelHashMap<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
    public void Clear() => items.Clear();
    public ParallelWriter AsParallelWriter() => new ParallelWriter { map = this };

    public struct ParallelWriter
    {
        internal NativeParallelHashMap<TKey, TValue> map;
        public bool TryAdd(TKey key, TValue value) => map.items.TryAdd(key, value);
    }
}

public struct FixedString64Bytes
{
    private readonly string value;
    private FixedString64Bytes(string value)
    {
        if (System.Text.Encoding.UTF8.GetByteCount(value) > 61) throw new ArgumentException("String too long for FixedString64Bytes");
        this.value = value;
    }
    public static implicit operator FixedString64Bytes(string value) => new FixedString64Bytes(value);
    public override string ToString() => value;
}
