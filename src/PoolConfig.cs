/*
 * PoolSpecs adds no fields; PoolConfig lists entries by PoolIds.
 */
using UnityEngine;

[System.Serializable]
public class PoolSpecs : IListItem<PoolIds>
{
}

public class PoolConfig : ListConfig<PoolSpecs, PoolIds>
{

}
