using System.Collections.Generic;

/// <summary>
/// Wraps a Dictionary so that reading a missing key never throws.
/// </summary>
public class SmartDictionary<K, V>
{
    Dictionary<K, V> internalDictionary = new Dictionary<K, V>();
    //if the key does not exist, default is returned instead of throwing an exception
    public V this[K key]
    {
        get
        {
            if (internalDictionary.ContainsKey(key))
                return internalDictionary[key];
            return default(V);
        }
        // Writing an existing key overwrites it, and a new key is added, so duplicate writes never
        // throw.
        set
        {
            if (internalDictionary.ContainsKey(key))
                internalDictionary[key] = value;
            else
                internalDictionary.Add(key, value);
        }
    }
}
