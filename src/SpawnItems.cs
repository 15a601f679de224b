using UnityEngine;

// spawns prefabs in charge of pooling
public class SpawnItems : MonoBehaviour, IResetable {
    public PoolIds[] spawnIds;

    public int count;

    [Range(0f, 1f)]
    public float chance;

    public float spawnForce;

    // if deactivate on timer ignoring outside deactivations
    [Tooltip("If > 0 will spawn & deactivate on timer")]
    public float onTimer;

    // If true will destroy parent on death spawning items
    public bool onDeath;

    HealthHandler _healthHandler;
    float _startTimeStamp;
    bool _isActivated = false;

    bool isPoolCreated = false;

    public Skill countIncreaseSkill;

    void Start() {
        _healthHandler = GetComponent<HealthHandler>();

        // With onDeath set, generic death is turned off so this component spawns the items and
        // then calls kill itself.
        if (onDeath && _healthHandler && _healthHandler.useGenericDeath) {
            Debug.LogWarning("Disabled useGenericDeath on healthHandler. SpawnItems will take care of destroy!");
            _healthHandler.useGenericDeath = false;
        }
    }

    void Update() {
        if (!_isActivated) {
            return;
        }

        // if needed, wait for health <= 0 to spawn (only once)
        if (onDeath && _healthHandler && _healthHandler.isDead()) {
            spawnItems();
            _healthHandler.kill();
        }


        // if needed, wait for time>x to spawn (only once)
        if (onTimer > 0 && Time.time - _startTimeStamp > onTimer) {
            spawnItems();
            gameObject.SetActive(false);
        }


    }

    public void activate() {
        _startTimeStamp = Time.time;
        _isActivated = true;
    }

    void spawnItems() {
        var realCount = getCount();
        // One roll decides the whole drop, and all items use one randomly chosen pool id.
        if (realCount > 0 && Random.value <= chance) {
            var id = Utils.randomFromArray(spawnIds);

            // The pool is extended only once, for whichever id is chosen first.
            if (!isPoolCreated) {
                var specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(id);
                specs.poolSize = specs.initialPoolSize;
                ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
                isPoolCreated = true;
            }

            // Items are spread evenly around the spawner. For example, 4 items point every 90
            // degrees, each tilted 45 degrees upward and placed 1.5 units out.
            float angleStep = 360f / realCount;
            for (int i = 0; i < realCount; i++) {
                var v = Quaternion.AngleAxis(angleStep * i, Vector3.up) * Vector3.forward + Vector3.up;
                var dir = v.normalized;
                var item = ListConfig<PoolSpecs, PoolIds>.getFromPool(id);
                item.transform.position = transform.position + dir * 1.5f;
                if (item.GetComponent<Rigidbody>()) {
                    item.GetComponent<Rigidbody>().AddForce(dir * spawnForce);
                }
            }
        }
    }

    public void reset() {
        _isActivated = false;
    }

    // returns the count based on count or if skill increase is present increase count by print point
    public int getCount() {
        if (countIncreaseSkill) {
            var skills = GameData.Instance.getSkills();

            return Mathf.RoundToInt(GameData.Instance.getSkillValue(countIncreaseSkill.Id, 0, skills.CountIncreaseUpgrade));

        }

        return count;
    }
}
