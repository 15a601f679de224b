/*
 * Drops coins or gems from an object, either when its HealthHandler reports death or when another
 * script calls spawnCollectibles or spawnOneCollectible. For coins, a count is drawn between the
 * min and max. Each coin is then given a small, medium or large denomination by weighted chance,
 * and the counts are adjusted so their total value reflects a remote multiplier for the coin
 * source. Each collectible is taken from a pool or loaded from Resources, placed two units above
 * the given center, flung with a random impulse and reparented to the container. In live event
 * sessions the component disables itself and never registers for death.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;



public class CollectibleSource : MonoBehaviour
{

    [FormerlySerializedAs("minSpawnAmount")]
    public int minSpawnCount = 1;

    [FormerlySerializedAs("maxSpawnAmount")]
    public int maxSpawnCount = 1;

    public float dropChance = 1;
    public CoinsSources coinSource;
    public GameCurrency currencyType;

    private HealthHandler _healthHandler;

    /// <summary>
    /// Remote values read in Awake; they default to 1, which leaves the value unchanged when they
    /// are absent.
    /// </summary>
    private float coinsMultiplierFromObjectives = 1f;
    private float coinsMultiplierFromEnemies = 1f;

    /// <summary>
    /// Worth of each denomination, used to convert between coin counts and total value.
    /// </summary>
    private int smallCoinsValue = 1;
    private int mediumCoinsValue = 5;
    private int largeCoinsValue = 10;

    /// <summary>
    /// Per-spawn tallies, reset at the start of each spawnCollectibles call.
    /// </summary>
    private int smallCoins;
    private int mediumCoins;
    private int largeCoins;
    private int gems;

    private CollectibleSourcesPoolHandler CollectiblePooler;
    private void Awake()
    {
        _healthHandler = GetComponent<HealthHandler>();
        coinsMultiplierFromObjectives = SWRVE.GetResourceAttribute<float>("Gameplay", "CoinsMultiplierForObjectives", 1f);
        coinsMultiplierFromEnemies = SWRVE.GetResourceAttribute<float>("Gameplay", "CoinsMultiplierForEnemies", 1f);

        // May be null; instantiateCollectible then skips pool creation.
        CollectiblePooler = LevelController.Instance.gameObject.GetComponent<CollectibleSourcesPoolHandler>();
    }

    private void OnEnable()
    {
        if (GameData.Instance.isLiveEventSession())
        {
            // Returning here also skips the death registration below.
            enabled = false;
            return;
        }
        if (_healthHandler)
        {
            _healthHandler.addOnDeathCallback(onDeath);
        }
    }

    public void spawnCollectibles(Transform container, Vector3 center)
    {
        smallCoins = 0;
        mediumCoins = 0;
        largeCoins = 0;
        gems = 0;

        // The +1 makes maxSpawnCount itself reachable; with min and max equal the count is fixed,
        // as with the boss coin drop.
        int spawnCount = UnityEngine.Random.Range(minSpawnCount, maxSpawnCount + 1); //Max is exclusive
        if (currencyType == GameCurrency.GEMS)
        {
            // Gems skip the denomination and multiplier steps; each unit of the count is one gem.
            spawnGems(container, center, spawnCount);
        }
        else
        {
            countCoins(spawnCount);
            countCoinsWithMultiplier();
            spawnCoins(container, center); //center sets height from which the new collectibles fall
        }
    }

    private void spawnGems(Transform container, Vector3 center, int spawnCount)
    {
        gems = spawnCount;

        if (_healthHandler)
        {
            // Unregisters this source's death drop, so a source used for a one-off gem spawn does
            // not drop again when the object dies.
            _healthHandler.removeOnDeathCallback(onDeath);
        }
        for (int i = 0; i < gems; i++)
        {
            spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_GEM);
        }
    }
    private void countCoins(int spawnCount)
    {
        for (int i = 0; i < spawnCount; i++)
        {
            if (currencyType == GameCurrency.COINS)
            {
                CoinsValueAtPlayerLevel valueFrequencies = GameData.Instance.getCoinsValueFrequencies();
                // Weighted pick: with frequencies 6, 3 and 1, a draw below 6 is small, below 9
                // medium, otherwise large.
                float decision = UnityEngine.Random.Range(0, valueFrequencies.SmallCoinFrequency + valueFrequencies.MediumCoinFrequency + valueFrequencies.LargeCoinFrequency);
                if (decision < valueFrequencies.SmallCoinFrequency)
                {
                    smallCoins++;
                }
                else if (decision < valueFrequencies.SmallCoinFrequency + valueFrequencies.MediumCoinFrequency)
                {
                    mediumCoins++;
                }
                else
                {
                    largeCoins++;
                }
            }
            else if (currencyType == GameCurrency.GEMS)
            {
                gems++;
            }
        }
    }
    private void countCoinsWithMultiplier()
    {
        // Worked example: 3 small and 1 medium are worth 8. With a multiplier of 2 the target is
        // 16, so the remainder is 8 and the adjustment is +1. The loop adds a medium (remaining 3)
        // then three smalls, ending with 6 small and 2 medium, worth 16.
        float valueToMultiply = smallCoins * smallCoinsValue + mediumCoins * mediumCoinsValue + largeCoins * largeCoinsValue;
        float valueWithMultiplier = GetValueWithMultiplier(valueToMultiply);
        // The floor drops any fractional difference, so a target of 8.6 from a value of 8 leaves
        // nothing to adjust.
        float remainingValue = Mathf.FloorToInt(Mathf.Abs(valueWithMultiplier - valueToMultiply));
        // When the multiplier is below 1 the counts are reduced, and only denominations that still
        // have coins are reduced.
        int moreOrLessCoinsAdjustment = Math.Sign(valueWithMultiplier - valueToMultiply);

        // The loop ends when the remainder is used up, or when no coin that fits is left to add
        // or remove.
        while (remainingValue > 0)
        {
            // Takes the largest denomination that fits first; when removing, a denomination with
            // none left is skipped.
            if (remainingValue >= largeCoinsValue && (moreOrLessCoinsAdjustment > 0 || largeCoins > 0))
            {
                remainingValue -= largeCoinsValue;
                largeCoins += moreOrLessCoinsAdjustment;
            }
            else if (remainingValue >= mediumCoinsValue && (moreOrLessCoinsAdjustment > 0 || mediumCoins > 0))
            {
                remainingValue -= mediumCoinsValue;
                mediumCoins += moreOrLessCoinsAdjustment;
            }
            else if (remainingValue >= smallCoinsValue && (moreOrLessCoinsAdjustment > 0 || smallCoins > 0))
            {
                remainingValue -= smallCoinsValue;
                smallCoins += moreOrLessCoinsAdjustment;
            }
            else
            {
                // Reached when removing and the remainder is smaller than any denomination still
                // held.
                break;
            }
        }
    }
    private float GetValueWithMultiplier(float value)
    {
        // Objective sources share one multiplier and enemy sources use another; any other source
        // leaves the value unchanged.
        if (coinSource.Equals(CoinsSources.SOURCE_MANDATORY_OBJECTIVE) || coinSource.Equals(CoinsSources.SOURCE_BONUS_OBJECTIVE))
        {
            value = value * coinsMultiplierFromObjectives;
        }
        if (coinSource.Equals(CoinsSources.SOURCE_ENEMY))
        {
            value = value * coinsMultiplierFromEnemies;
        }
        return value;
    }
    private void spawnCoins(Transform container, Vector3 center)
    {
        for (int i = 0; i < smallCoins; i++)
        {
            spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_COIN_SMALL);
        }
        for (int i = 0; i < mediumCoins; i++)
        {
            spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM);
        }
        for (int i = 0; i < largeCoins; i++)
        {
            spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_COIN_LARGE);
        }
    }
    private void spawnCollectible(Transform container, Vector3 center, PoolIds ObjectPoolId)
    {
        // The height offset is added on top of the center passed in.
        Vector3 position = center + Vector3.up * 2f;
        GameObject collectible = instantiateCollectible(position, ObjectPoolId);
        initCollectible(container, collectible);
    }
    private void initCollectible(Transform container, GameObject obj)
    {
        // forward and high are intentioanlly set the same, so the coin has a nice upward trajectory and some sideways momentum
        Vector3 initialVelocity = new Vector3(UnityEngine.Random.Range(-80f, 80f), 40, UnityEngine.Random.Range(-80f, 80f));
        CollectibleHandler collectibleHandler = obj.GetComponent<CollectibleHandler>();
        collectibleHandler.coinSource = coinSource;
        collectibleHandler.currencyType = currencyType;
        // Impulse of 40 upward with a random horizontal push of up to 80 on each axis, so
        // direction and reach vary per collectible.
        obj.GetComponent<Rigidbody>().AddForce(initialVelocity, ForceMode.Impulse);
        // worldPositionStays true keeps the spawn position while moving the object under the
        // container.
        obj.transform.SetParent(container, true);
    }

    /// <summary>
    /// Spawns a single collectible whose denomination is picked by the same weighted chance as
    /// countCoins, with no count or multiplier step.
    /// </summary>
    public void spawnOneCollectible(Transform container, Vector3 center)
    {
        // forward and high are intentioanlly set the same, so the coin has a nice upward trajectory and some sideways momentum
        Vector3 initialVelocity = new Vector3(UnityEngine.Random.Range(-80f, 80f), 40, UnityEngine.Random.Range(-80f, 80f));
        Vector3 position = center + Vector3.up * 2f;

        GameObject collectible = instantiateRandomCollectible(position);
        CollectibleHandler collectibleHandler = collectible.GetComponent<CollectibleHandler>();
        collectibleHandler.coinSource = coinSource;
        collectibleHandler.currencyType = currencyType;
        collectible.GetComponent<Rigidbody>().AddForce(initialVelocity, ForceMode.Impulse);
        collectible.transform.SetParent(container, true);
    }

    private GameObject instantiateCollectible(Vector3 position, PoolIds ObjectPoolId)
    {
        if (CollectiblePooler != null)
        {
            // Makes sure the pool for this kind exists before taking from it.
            CollectiblePooler.PoolInit(ObjectPoolId);
        }

        //Checking the pool to reuse recently used coins or gems
        GameObject instantiatedObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(ObjectPoolId);

        // Pool empty or not set up, so the prefab is loaded instead.
        if (instantiatedObject == null)
        {
            string collectiblePrefabPath = string.Empty;
            switch (ObjectPoolId)
            {
                case PoolIds.POOLED_COLLECTIBLE_COIN_SMALL: collectiblePrefabPath = "Prefabs/3dCoinSmall"; break;
                case PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM: collectiblePrefabPath = "Prefabs/3dCoinMedium"; break;
                case PoolIds.POOLED_COLLECTIBLE_COIN_LARGE: collectiblePrefabPath = "Prefabs/3dCoinLarge"; break;
                case PoolIds.POOLED_COLLECTIBLE_GEM: collectiblePrefabPath = collectiblePrefabPath = "Prefabs/3dgem"; break;
            }
            instantiatedObject = Instantiate((GameObject)(Resources.Load(collectiblePrefabPath)), position, transform.rotation);
            CollectibleHandler collectibleHandler = instantiatedObject.GetComponent<CollectibleHandler>();
            // Sets the handler's DestroyInstedOfDisabling flag on objects created outside the
            // pool; pooled objects keep their own setting.
            collectibleHandler.DestroyInstedOfDisabling = true;

        }
        else
        {
            // Pooled objects are moved into place and take this source's rotation, matching
            // freshly made ones.
            instantiatedObject.transform.position = position;
            instantiatedObject.transform.rotation = transform.rotation;
        }

        return instantiatedObject;
    }

    private GameObject instantiateRandomCollectible(Vector3 position)
    {
        // This default also covers currencies other than coins and gems.
        PoolIds collectibleToInstantiatePoolID = PoolIds.POOLED_COLLECTIBLE_COIN_SMALL;

        if (currencyType == GameCurrency.COINS)
        {
            CoinsValueAtPlayerLevel valueFrequencies = GameData.Instance.getCoinsValueFrequencies();
            float decision = UnityEngine.Random.Range(0, valueFrequencies.SmallCoinFrequency + valueFrequencies.MediumCoinFrequency + valueFrequencies.LargeCoinFrequency);

            if (decision < valueFrequencies.SmallCoinFrequency)
            {
                collectibleToInstantiatePoolID = PoolIds.POOLED_COLLECTIBLE_COIN_SMALL;
            }
            else if (decision < valueFrequencies.SmallCoinFrequency + valueFrequencies.MediumCoinFrequency)
            {
                collectibleToInstantiatePoolID = PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM;
            }
            else
            {
                collectibleToInstantiatePoolID = PoolIds.POOLED_COLLECTIBLE_COIN_LARGE;
            }
        }
        else if (currencyType == GameCurrency.GEMS)
        {
            collectibleToInstantiatePoolID = PoolIds.POOLED_COLLECTIBLE_GEM;
        }

        return instantiateCollectible(position, collectibleToInstantiatePoolID);
    }

    private void onDeath()
    {
        if (currencyType == GameCurrency.COINS && GameData.Instance.CoinsDropRateBoost > 0)
        {
            // The boost scales dropChance in place, e.g. 0.5 with a 0.2 boost becomes 0.6, and the
            // raised value stays on the field.
            dropChance *= 1f + GameData.Instance.CoinsDropRateBoost;
        }
        // A dropChance of 1 or more always drops, since Random.value never exceeds 1.
        if (UnityEngine.Random.value <= dropChance)
        {
            // Collectibles go under this object's parent, one unit above it.
            spawnCollectibles(transform.parent, transform.position + Vector3.up);
        }
    }
}
