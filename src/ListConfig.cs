using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A config list of specs looked up by id, with one object pool per id. The component in the scene
/// becomes the instance the static getters read. A pool holds inactive copies of the specs' prefab
/// (resourcePath) under a container named PoolContainer_ plus the id type's name; getFromPool
/// activates and hands out a free (inactive) copy, and an object goes back to its pool by being
/// deactivated. An exhausted or missing pool hands out null.
/// </summary>
public class ListConfig<TSpecs, TIds> : MonoBehaviour where TSpecs : IListItem<TIds> where TIds : struct, Enum
{
    public static ListConfig<TSpecs, TIds> instance;

    public TSpecs[] specs;

    static Dictionary<TIds, GameObject[]> _pools = new Dictionary<TIds, GameObject[]>();
    static GameObject _container;

    public Dictionary<TIds, GameObject[]> pool
    {
        get { return _pools; }
    }

    protected virtual void Awake()
    {
        instance = this;
    }

    public static TSpecs[] getSpecsList()
    {
        if (instance == null || instance.specs == null)
            return new TSpecs[0];
        return instance.specs;
    }

    /// <summary>
    /// The entry with this id, or null when the list has none.
    /// </summary>
    public static TSpecs getSpecs(TIds id)
    {
        foreach (TSpecs s in getSpecsList())
        {
            if (s != null && EqualityComparer<TIds>.Default.Equals(s.id, id))
                return s;
        }
        return null;
    }

    /// <summary>
    /// The id of the entry whose name matches; the default id when none does.
    /// </summary>
    public static TIds getIdByName(string name)
    {
        foreach (TSpecs s in getSpecsList())
        {
            if (s != null && s.name == name)
                return s.id;
        }
        return default(TIds);
    }

    /// <summary>
    /// The id whose enum name is the given string (as saved by id.ToString()); the default id when
    /// it names none.
    /// </summary>
    public static TIds getIdByStringId(string stringId)
    {
        foreach (TSpecs s in getSpecsList())
        {
            if (s != null && s.id.ToString() == stringId)
                return s.id;
        }
        TIds parsed;
        if (!string.IsNullOrEmpty(stringId) && Enum.TryParse(stringId, out parsed))
            return parsed;
        return default(TIds);
    }

    public static bool PoolExists(TSpecs specs)
    {
        return specs != null && _pools.ContainsKey(specs.id);
    }

    /// <summary>
    /// Creates the pools of the given ids (of every entry when ids is null), each filled with its
    /// initialPoolSize copies; an entry that already has a pool keeps it.
    /// </summary>
    public static void createPools(TIds[] ids = null)
    {
        foreach (TSpecs s in getSpecsList())
        {
            GameObject[] existing;
            // A pool whose copies were destroyed (with the world they lived in) is made anew.
            if (s != null && _pools.TryGetValue(s.id, out existing) && Array.Exists(existing, go => go == null))
                _pools.Remove(s.id);
            if (s == null || _pools.ContainsKey(s.id))
                continue;
            if (ids != null && Array.IndexOf(ids, s.id) < 0)
                continue;
            s.poolSize = s.initialPoolSize;
            AddNewElementsToPool(s);
        }
    }

    /// <summary>
    /// Adds specs.poolSize new inactive copies of the entry's prefab to its pool (initialPoolSize
    /// copies when poolSize was never set), creating the pool if needed.
    /// </summary>
    public static void AddNewElementsToPool(TSpecs specs)
    {
        if (specs == null)
            return;
        GameObject[] old;
        if (!_pools.TryGetValue(specs.id, out old))
            old = new GameObject[0];
        int count = Mathf.Max(0, specs.poolSize > 0 ? specs.poolSize : specs.initialPoolSize);
        GameObject[] objects = new GameObject[old.Length + count];
        old.CopyTo(objects, 0);
        if (count > 0)
        {
            GameObject prefab = string.IsNullOrEmpty(specs.resourcePath) ? null : Resources.Load(specs.resourcePath) as GameObject;
            Transform parent = getContainer().transform;
            for (int i = 0; i < count; i++)
            {
                GameObject go = prefab != null ? (GameObject)Instantiate(prefab, parent) : new GameObject();
                go.transform.SetParent(parent, false);
                go.name = (prefab != null ? prefab.name : specs.name) + "_" + (old.Length + i);
                go.SetActive(false);
                objects[old.Length + i] = go;
            }
        }
        _pools[specs.id] = objects;
    }

    /// <summary>
    /// Activates and returns the first free copy in the id's pool; null when there is no pool or
    /// every copy is in use.
    /// </summary>
    public static GameObject getFromPool(TIds id)
    {
        GameObject[] objects;
        if (!_pools.TryGetValue(id, out objects))
            return null;
        foreach (GameObject go in objects)
        {
            if (go != null && !go.activeSelf)
            {
                go.SetActive(true);
                return go;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys every pooled copy and forgets the pools.
    /// </summary>
    public static void clearPools()
    {
        foreach (GameObject[] objects in _pools.Values)
        {
            foreach (GameObject go in objects)
            {
                if (go != null)
                    Destroy(go);
            }
        }
        _pools.Clear();
    }

    static GameObject getContainer()
    {
        if (_container == null)
            _container = new GameObject("PoolContainer_" + typeof(TIds).Name);
        return _container;
    }
}
