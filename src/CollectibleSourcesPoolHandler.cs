/*
 * Creates each collectible pool at most once per handler, so repeated requests are cheap. Start
 * prepares the three coin pools. The gem pool is made on its first request, and CollectibleSource
 * sends a request before every take from the pool.
 */
using UnityEngine;

public class CollectibleSourcesPoolHandler : MonoBehaviour
{
    /// <summary>
    /// One flag per pool; PoolInit picks which one PoolInitialization sets through the ref.
    /// </summary>
    private bool IsSmallCoinPoolCreated = false;
    private bool IsMediumCoinPoolCreated = false;
    private bool IsLargeCoinPoolCreated = false;
    private bool IsGemPoolCreated = false;

    void Start()
    {
        PoolInit(PoolIds.POOLED_COLLECTIBLE_COIN_SMALL);
        PoolInit(PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM);
        PoolInit(PoolIds.POOLED_COLLECTIBLE_COIN_LARGE);
    }

    public void PoolInit(PoolIds ObjectPoolId)
    {
        // Pool ids other than the four collectibles are ignored.
        switch (ObjectPoolId)
        {
            case PoolIds.POOLED_COLLECTIBLE_COIN_SMALL:
                PoolInitialization(ref IsSmallCoinPoolCreated, ObjectPoolId);
                break;
            case PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM:
                PoolInitialization(ref IsMediumCoinPoolCreated, ObjectPoolId);
                break;
            case PoolIds.POOLED_COLLECTIBLE_COIN_LARGE:
                PoolInitialization(ref IsLargeCoinPoolCreated, ObjectPoolId);
                break;
            case PoolIds.POOLED_COLLECTIBLE_GEM:
                PoolInitialization(ref IsGemPoolCreated, ObjectPoolId);
                break;
        }
    }

    private void PoolInitialization(ref bool IsPoolCreated, PoolIds ObjectPoolId)
    {
        if (!IsPoolCreated)
        {
            PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(ObjectPoolId);
            // The size is reset to the configured starting size before the pool is filled.
            specs.poolSize = specs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);

            IsPoolCreated = true;
        }
    }

}
