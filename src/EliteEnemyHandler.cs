/*
 * Turns an enemy into an elite while this component is enabled. OnEnable enlarges it, multiplies
 * max health by 10 and damage by 3, swaps its material, and attaches an aura, a skull icon and a
 * coin drop source. OnDisable reverses each of these changes and then destroys the component, so
 * making the enemy elite again needs a new instance.
 */
using UnityEngine;

public class EliteEnemyHandler : MonoBehaviour
{
    private HealthHandler _healthHandler;
    private AttackHandler _attackHandler;

    private Material _initialMaterial;
    private GameObject _skullSprite;
    private CollectibleSource _collectibleSource;
    private GameObject _eliteEfect;

    private float _damageMultiplier = 3;
    private float _healthMultiplier = 10;
    private AIHandler _aiHandler;

    protected virtual void OnEnable()
    {
        _aiHandler = GetComponent<AIHandler>();
        changeScale(_aiHandler.BossModeScaler);
        LevelInfo.Instance.register(gameObject);

        _healthHandler = GetComponent<HealthHandler>();
        _healthHandler.setMaxHealth((int)(_healthHandler.getInitialHealth() * _healthMultiplier));
        _healthHandler.healthBarRoot.SetActive(true);

        _attackHandler = GetComponent<AttackHandler>();
        _attackHandler.dmgModifier *= _damageMultiplier;

        //materials overrides
        _initialMaterial = GetComponentInChildren<Renderer>().material;
        GetComponentInChildren<Renderer>().material = Resources.Load("Materials/Enemieselite_1") as Material;
        _eliteEfect = Instantiate(Resources.Load("Effects/Particles/VFX_Elite_MagicAura_A", typeof(GameObject))) as GameObject;
        _eliteEfect.transform.position = transform.position;
        _eliteEfect.transform.parent = transform;

        //skull icon
        _skullSprite = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/EliteSkullSprite"),
            transform) as GameObject;
        //drops
        _collectibleSource = gameObject.AddComponent<CollectibleSource>();
        _collectibleSource.minSpawnCount = 6;
        _collectibleSource.maxSpawnCount = 10;
        _collectibleSource.dropChance = 1;
        _collectibleSource.currencyType = GameCurrency.COINS;
    }

    protected virtual void OnDisable()
    {
        // Reverses the OnEnable scaling. With m = (1+s)/2, passing 2/m - 1 makes changeScale
        // multiply by 1/m. Example: BossModeScaler 3 gives m=2, an argument of 0 and a multiplier
        // of 0.5.
        changeScale(2f / Mathf.Lerp(1, _aiHandler.BossModeScaler, 0.5f) - 1f);

        // Example: an initial health of 50 became 500, and dividing returns it to 50 with health
        // refilled to that value. The int cast truncates.
        _healthHandler.maxHealth = (int)(_healthHandler.maxHealth / _healthMultiplier);
        _healthHandler.setHealth(_healthHandler.maxHealth);
        _healthHandler.healthBarRoot.SetActive(false);

        _attackHandler.dmgModifier /= _damageMultiplier;

        GetComponentInChildren<Renderer>(true).material = _initialMaterial;
        Destroy(_eliteEfect);
        Destroy(_skullSprite);
        Destroy(_collectibleSource);
        Destroy(this);
    }

    /// <summary>
    /// Scales by the midpoint between 1 and scale. The box collider's y size and centre are divided
    /// by the same factor, so its world-space height stays unchanged while x and z grow.
    /// </summary>
    private void changeScale(float scale)
    {
        float multiplier = Mathf.Lerp(1, scale, 0.5f);
        transform.localScale *= multiplier;
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider)
        {
            collider.size = new Vector3(collider.size.x, collider.size.y / multiplier, collider.size.z);
            collider.center = new Vector3(collider.center.x, collider.center.y / multiplier, collider.center.z);
        }
    }
}
