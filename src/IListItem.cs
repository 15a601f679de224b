using System;

/// <summary>
/// Base of every entry of a ListConfig: the id it is looked up by, its name, and the prefab that
/// its pool is filled from (resourcePath under Resources) with the pool's sizes.
/// </summary>
[Serializable]
public class IListItem<T>
{
    public string name;
    public T id;
    public string resourcePath;
    public int initialPoolSize;
    public int poolSize;
}
