/*
 * Each operation passes straight to a private Dictionary, so its rules hold: the getter and Add
 * throw on a missing or duplicate key, while the setter adds or replaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// A dictionary an inspector can fill (the scene builder does it here), read by key.
[Serializable]
public class SerializableDictionary<TKey, TValue> : DrawableDictionary, IEnumerable<KeyValuePair<TKey, TValue>>
{
    private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

    public TValue this[TKey key]
    {
        get { return _dictionary[key]; }
        set { _dictionary[key] = value; }
    }

    public void Add(TKey key, TValue value)
    {
        _dictionary.Add(key, value);
    }

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    /// <summary>
    /// Enumeration follows the Dictionary's order, which is not guaranteed to match insertion
    /// order.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
