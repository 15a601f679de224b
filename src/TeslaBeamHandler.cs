/*
 * Drives a lightning beam drawn with a LineRenderer. A main beam follows its owner's bullet spawn
 * point and, every checkHitInterval seconds, sphere-casts forward. It damages the first
 * non-friendly HealthHandler it hits, or otherwise shortens itself to whatever blocked it. When
 * setBeamParams allows forks, it aims pooled child beams, themselves TeslaBeamHandlers, at random
 * nearby non-friendly objects within 85 degrees of its forward and splits its damage among them.
 * Fork beams track their parentBeam and switch off along with it, and the jagged shape is redrawn
 * each frame from _length.
 */
using UnityEngine;

public class TeslaBeamHandler : MonoBehaviour {
    public ParticleSystem endParticle;

    public GameObject parentBeam;

    // config parameters
    public const float checkHitInterval = 0.1f;
    /// <summary>
    /// The next time a hit check may run; it starts at 0, so the first Update checks at once.
    /// </summary>
    float _checkHitTime = 0;
    /// <summary>
    /// _maxForkTargets caps forks per hit, and _forkedTargets counts the forks aimed in the current
    /// check and marks where the idle chain beams begin.
    /// </summary>
    int _maxForkTargets = 0;
    int _forkedTargets = 0;
    float _forkRadius = 5;
    float _damage = 1;

    public float maxLength = 40;
    public float width = 1;

    // specs
    LineRenderer _lineRenderer;
    /// <summary>
    /// Pooled fork beams sized by setBeamParams; the slots below _forkedTargets are in use.
    /// </summary>
    GameObject[] _chainBeam;
    float _length;
    /// <summary>
    /// A main beam takes range from the tesla gun upgrade, and a fork takes the distance to its
    /// target; _length is the drawn length, kept at or below range.
    /// </summary>
    float range;
    /// <summary>
    /// The earliest time another electricity effect may spawn.
    /// </summary>
    float _electricityEffectTime;

    // pools
    PoolIds electicity_effect = PoolIds.POOLED_ELECTRICITY_EFFECT;
    PoolIds tesla_effect = PoolIds.POOLED_TESLA_BEAM;
    bool isPoolCreated = false;

    Transform _playerBulletSpawn;
    GameObject _player;

    void Awake() {
        _lineRenderer = GetComponent<LineRenderer>();
        // Each beam creates its own additive particle material.
        _lineRenderer.material = new Material(Shader.Find("Particles/Additive"));
        
        // set range from skill
        var specs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(WeaponIds.WEAPON_PLAYER_TESLA_GUN);
        var skills = GameData.Instance.getSkills();
        range = specs.getUpgradeValue(skills.WeaponRange, 0);
        _length = range;

        // Any assigned endParticle is replaced by the first ParticleSystem on this object or its
        // children.
        endParticle = GetComponentInChildren<ParticleSystem>();
    }

    private void OnDisabled() {
        for (int i = 0; i < _chainBeam.Length; i++) {
            _chainBeam[i].SetActive(false);
        }
    }

    void Update() {
        // handle deactivation on parent beam
        if (parentBeam != null && !parentBeam.activeInHierarchy) {
            gameObject.SetActive(false);
            return;
        }

        // look for player in a parent
        var bulletHandler = transform.parent.GetComponent<BulletHandler>();
        if (parentBeam == null && bulletHandler && _player != bulletHandler.getOwner()) {
            setPlayer(bulletHandler.getOwner());
        }

        if (parentBeam == null) {
            // Until an owner is known, the main beam does not move, check hits or redraw.
            if (_playerBulletSpawn == null) {
                return;
            }

            transform.position = _playerBulletSpawn.position;
        }

        // set forward in XZ plane for bullets
        transform.forward = new Vector3(transform.forward.x, 0, transform.forward.z);

        // Hits are checked at most every 0.1 s, and the last _length and forks are kept between
        // checks, so damage is dealt per check. A damage of 1 gives at most 10 per second.
        if (Time.time >= _checkHitTime) {
            _checkHitTime = Time.time + checkHitInterval;

            // The beam starts each check at full range with no forks, so a cast that hits nothing
            // leaves full length and every chain beam hidden.
            _length = range;
            _forkedTargets = 0;

            // check if the beam can hit anything
            RaycastHit hit;
            // The cast starts one unit behind the beam and 0.33 up, with a radius of 0.5, and
            // reaches as far as range.
            if (Physics.SphereCast(transform.position - transform.forward + Vector3.up * 0.33f, .5f, transform.forward, out hit, range)) {
                var healthHandler = hit.transform.gameObject.GetComponent<HealthHandler>();
                if (healthHandler != null && healthHandler.type != HealthType.TYPE_FRIENDLY) {
                    hit = hitEnemy(hit, healthHandler);
                } else {
                    // When blocked by a friendly or non-damageable object, the beam stops half a
                    // unit past that object's position, capped at range.
                    _length = (hit.transform.position - transform.position).magnitude + 0.5f;
                    _length = Mathf.Min(_length, range);
                    _forkedTargets =  0;
                }
            }
        }

        // Hides the chain beams from index _forkedTargets up; after a check without forks, that is
        // all of them.
        if (_chainBeam != null) {
            for (int i = _forkedTargets; i < _chainBeam.Length; i++) {
                _chainBeam[i].SetActive(false);
            }
        }

        // update effects
        if (Time.timeScale > 0) {
            // Skipped while timeScale is 0, so the shape freezes when paused.
            updateLightingEffect();
        }
    }

    /// <summary>
    /// Damages the hit target with a push along forward, then fills chain-beam slots if forks are
    /// allowed; the hit itself is returned unchanged.
    /// </summary>
    RaycastHit hitEnemy(RaycastHit hit, HealthHandler healthHandler) {
        // deal damage to main target
        healthHandler.getHit(transform.forward * 500, _damage, DamageType.TYPE_ELECTRIC, _player);
        spawnElectricityEffect(hit.transform.position);

        // handle fork beams
        if (_maxForkTargets > 0) {
            _forkedTargets = 0;

            var objects = LevelInfo.Instance.getObjectsInArea(hit.transform.position, _forkRadius);
            // Picks are random and without replacement from objects within _forkRadius. A rejected
            // pick decrements i so it does not use up a fork slot, and removing every pick ends
            // the loop once the list runs out.
            for (int i = 0; i < _maxForkTargets && objects.Count > 0; i++) {
                // select a random target from the remaining, eliminate from list
                int index = Random.Range(0, objects.Count);

                // don't fork to friendlies
                if (objects[index].healthHandler.type == HealthType.TYPE_FRIENDLY || objects[index].obj == hit.transform.gameObject) {
                    i--;
                } else {
                    var diff = objects[index].obj.transform.position - hit.transform.position;
                    // check if target is in FOV
                    var angle = Vector3.Angle(diff.normalized, transform.forward) *  Mathf.Sign(Vector3.Cross(diff, transform.forward).y);
                    if (Mathf.Abs(angle) < 85) {
                        // ok, could hit this target, create another lightning beam
                        spawnForkedBeam(hit.collider.bounds.center, objects[index].obj);
                    } else {
                        i--;
                    }
                }
                objects.RemoveAt(index);
            }

            // reduce forked targets damage
            for (int i = 0; i < _forkedTargets; i++) {
                // Fork damage is split evenly, so damage 1 with 4 forks gives 0.25 each. Forks get
                // zero radius and zero targets, so they never fork further.
                _chainBeam[i].GetComponent<TeslaBeamHandler>().setBeamParams(_damage / _forkedTargets, 0, 0);
            }

            // update my target range based on fork target
            _length = _forkedTargets <= 0 && parentBeam != null ? range : (hit.transform.position - transform.position).magnitude + 0.5f;
            _length = Mathf.Min(_length, range);
        }
        return hit;
    }

    void updateLightingEffect() {
        // long in units
        int capSegments = Mathf.Max(1, Mathf.RoundToInt(_length));
        var positions = new Vector3[capSegments];

        // make it wave some, add a tiny amount of randomness
        float seed = Time.time * 10f;

        _lineRenderer.positionCount = capSegments;

        positions[0] = new Vector3(0f, 0f, 0f);
        for (int i = 1; i < capSegments; i++) {
            // Each point after the origin wobbles sideways and upward by time-driven sine waves
            // plus random jitter.
            float x = (Mathf.Cos((float)i * 3f + seed) * 1.5f + Random.Range(-2.75f, 2.75f)) * 0.069886667f;
            float y = (1f + Mathf.Sin((float)i * 2f + seed) * 1.5f + Random.Range(-0.95f, 0.95f)) * 0.0698866667f;
            positions[i] = new Vector3(x, y, (float)i);
        }

        // Thickness pulses slightly with time, is scaled by width and tapers to 75% at the end.
        float thickness = 0.12f + Mathf.Sin(seed) * 0.0075f;
        thickness *= width;
        _lineRenderer.startWidth = thickness;
        _lineRenderer.endWidth = thickness * 0.75f;
        _lineRenderer.SetPositions(positions);

        // set position to last but one element (as the last element has strange behaviour, at least on android?)
        if (endParticle && positions.Length > 1) {
            endParticle.transform.localPosition = positions[positions.Length-2];
        }
    }

    /// <summary>
    /// Takes the next free chain slot. The caller's loop keeps _forkedTargets below
    /// _maxForkTargets, which setBeamParams guarantees fits the array. Range is set to the distance
    /// to the target, so the fork reaches just that target.
    /// </summary>
    private void spawnForkedBeam(Vector3 origin, GameObject target) {
        // spawn fork beam
        var forkedBeam = _chainBeam[_forkedTargets].GetComponent<TeslaBeamHandler>();
        forkedBeam.setPlayer(_player);
        forkedBeam.width = 0.75f;
        forkedBeam.maxLength = (target.transform.position - origin).magnitude;
        forkedBeam.range = (target.transform.position - origin).magnitude;
        forkedBeam.parentBeam = gameObject;
        // The fork starts at the hit collider's bounds centre and faces its target.
        _chainBeam[_forkedTargets].transform.position = origin;
        _chainBeam[_forkedTargets].transform.LookAt(target.transform);
        _chainBeam[_forkedTargets].SetActive(true);

        _forkedTargets++;
    }

    // electricity effect
    void spawnElectricityEffect(Vector3 origin) {
        // Throttles effects from this beam to one every 0.55 to 0.8 s.
        if (Time.time > _electricityEffectTime) {
            _electricityEffectTime = Time.time + Random.Range(0.55f, 0.8f);
            var effect = ListConfig<PoolSpecs, PoolIds>.getFromPool(electicity_effect);
            effect.transform.position = origin;
            effect.SetActive(true);
        }
    }

    /// <summary>
    /// The first call fills both pools to their initial size. The chain array is reallocated only
    /// when it must grow, with the old beams deactivated first.
    /// </summary>
    public void setBeamParams(float damage, float forkRadius, int maxTargets) {
        _damage = damage;
        _forkRadius = forkRadius;
        _maxForkTargets = maxTargets;

        if (!isPoolCreated) {
            var poolSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(electicity_effect);
            poolSpecs.poolSize = poolSpecs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(poolSpecs);

            var teslaSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(tesla_effect);
            teslaSpecs.poolSize = teslaSpecs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(teslaSpecs);

            isPoolCreated = true;
        }

        if (_chainBeam == null || _chainBeam.Length < _maxForkTargets) {
            // deactivate previous beams, we will create a new bigger set
            for (int i = 0; _chainBeam != null && i < _chainBeam.Length; i++) { 
                _chainBeam[i].SetActive(false);
            }

            // set up
            _chainBeam = new GameObject[_maxForkTargets];
            for (int i = 0; i < _maxForkTargets; i++) {
                _chainBeam[i] = ListConfig<PoolSpecs, PoolIds>.getFromPool(tesla_effect);
            }
        }
    }

    /// <summary>
    /// Caches the owner's bullet spawn; the owner must carry a ShootingHandler.
    /// </summary>
    void setPlayer(GameObject player) {
        _player = player;
        _playerBulletSpawn = _player.GetComponent<ShootingHandler>().bulletSpawn;
    }
}
