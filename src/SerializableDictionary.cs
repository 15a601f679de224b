using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that can be saved by field-based serializers (JsonUtility and the like), which do
/// not write dictionaries: its entries are kept as two parallel lists, keys and values. The
/// dictionary is built from the lists when first used and again whenever the lists were replaced
/// (a profile was loaded into them); each use writes the dictionary's entries back into the lists,
/// so a save finds them as of the last use. Values are shared, so changes made to a value object
/// are in the lists at once.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue>
{
    public List<TKey> keys = new List<TKey>();
    public List<TValue> values = new List<TValue>();

    [NonSerialized]
    private Dictionary<TKey, TValue> _dictionary;
    [NonSerialized]
    private List<TKey> _builtFromKeys;

    public static T New<T>() where T : SerializableDictionary<TKey, TValue>, new()
    {
        return new T();
    }

    public Dictionary<TKey, TValue> dictionary
    {
        get
        {
            if (_dictionary == null || !ReferenceEquals(_builtFromKeys, keys))
            {
                _dictionary = new Dictionary<TKey, TValue>();
                if (keys != null && values != null)
                {
                    for (int i = 0; i < keys.Count && i < values.Count; i++)
                    {
                        _dictionary[keys[i]] = values[i];
                    }
                }
            }
            keys = new List<TKey>(_dictionary.Keys);
            values = new List<TValue>(_dictionary.Values);
            _builtFromKeys = keys;
            return _dictionary;
        }
    }
}
