/*
 * Manages timed status effects on a game object. It builds each effect's visual from a prefab
 * under this object. Applying an effect disables the attack, movement and AI handlers, or, for a
 * frozen boss, halves movement and animation speed instead. Each frame it deals the summed damage
 * per second of every active effect through HealthHandler and ends all effects once the owner is
 * dead. When an inactive effect has shouldFinish set, it hides the visual and calls effectEnded to
 * re-enable the handlers and undo the slowdown.
 */
using UnityEngine;

// use this script as component to enable status effect on gameobjects
public class StatusEffectHandler : MonoBehaviour, IResetable {
    // list of all posible effects, attach as needed
    public StatusEffect[] effects;

    // references for all different scripts & components
    private AttackHandler attackHandler;
    private MovementHandler movementHandler;
    private HealthHandler healthHandler;
    private AIHandler aiHandler;

    private GameObject _attacker;

    void Start() {
        attackHandler = GetComponent<AttackHandler>();
        movementHandler = GetComponent<MovementHandler>();
        aiHandler = GetComponent<AIHandler>();
        healthHandler = GetComponent<HealthHandler>();
    }

    /// <summary>
    /// Each effect with a prefab gets one instance, parented with worldPositionStays false so the
    /// offset and scale are local, and kept hidden until the effect is applied.
    /// </summary>
    void Awake() {
        foreach (var effect in effects) {
            if (effect.effectPrefab) {
                // Frozen visuals are sized to the first child SkinnedMeshRenderer's bounds: the
                // extents, enlarged by 1.2, multiply the prefab scale, with height halved. For
                // example, extents (0.5, 1, 0.5) give factors (0.6, 0.6, 0.6).
                if (effect.id == StatusEffectIds.STATUS_FROZEN) {
                    effect.effect = Instantiate(effect.effectPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));

                    var skinnedMeshRenderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
                    if (skinnedMeshRenderer) {
                        var scale = effect.effect.transform.localScale;
                        var extents = skinnedMeshRenderer.bounds.extents * 1.2f;
                        effect.effect.transform.localScale = new Vector3(scale.x * extents.x, scale.y * extents.y * 0.5f, scale.z * extents.z);
                    }
                } else {
                    // Other visuals are rotated so that their forward points up.
                    effect.effect = Instantiate(effect.effectPrefab, Vector3.zero, Quaternion.LookRotation(Vector3.up));
                }
                effect.effect.transform.SetParent(transform, false);
                effect.effect.transform.localPosition = effect.offset;
                // The per-effect scale multiplies on top of any frozen sizing, so both apply.
                effect.effect.transform.localScale = new Vector3(
                    effect.effect.transform.localScale.x * effect.scale.x, 
                    effect.effect.transform.localScale.y * effect.scale.y, 
                    effect.effect.transform.localScale.z * effect.scale.z);
                effect.effect.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Divides movement speed and the speed of every animation state by the factor; passing the
    /// reciprocal undoes it. A factor of 2 halves speeds and 0.5 restores them, while zero returns
    /// with no change.
    /// </summary>
    void applySlowdownEffect(float slowdownFactor) {
        if (slowdownFactor == 0) {
            return;
        }

        if (movementHandler) {
            movementHandler.speed /= slowdownFactor;
        }

        var animation = GetComponent<Animation>();
        foreach (AnimationState state in animation) {
            state.speed /= slowdownFactor;
        }
    }

    // get a specified status effect
    public StatusEffect getEffect(StatusEffectIds id) {
        // Returns the first effect with a matching id, or null when there is none; callers check
        // for null.
        foreach (var e in effects) {
            if (e.id == id) {
                return e;
            }
        }
        return null;
    }

    // start applying an effect
    public void applyStatusEffect(StatusEffectIds id, float duration, float dps, GameObject attacker = null) {
        // One attacker field serves all effects, so the latest caller is credited with the damage
        // from every active effect in Update.
        _attacker = attacker;
        var e = getEffect(id);
        if (e == null) {
            return;
        }
        
        if (e.effect) {
            e.effect.SetActive(true);
        }
       
        // start runs whether or not the effect is already active.
        e.start(duration, dps);

        switch (e.id) {
            case StatusEffectIds.STATUS_FROZEN:
                // A frozen boss keeps acting but is slowed. A slowdownFactor of 0 means no
                // slowdown is in place yet, so a second freeze does not halve speeds again.
                if (e.id == StatusEffectIds.STATUS_FROZEN && GetComponent<BossEnemyHandler>()) {
                    if (e.slowdownFactor == 0) {
                        e.slowdownFactor = 2f;
                        applySlowdownEffect(e.slowdownFactor);
                    }
                } else {
                    // Non-boss targets freeze fully: attacks stop, including any running
                    // coroutines, and movement and AI are disabled.
                    if (attackHandler) {
                        attackHandler.enabled = false;
                        attackHandler.StopAllCoroutines();
                    }
                    if (movementHandler) { // or set to child MOVEMENT
                        movementHandler.enabled = false;
                    }
                    if (aiHandler) { // or set to child AI
                        aiHandler.stopAnimation();
                        aiHandler.enabled = false;
                    }
                }
                
                break;

            case StatusEffectIds.STATUS_STUNNED:
            case StatusEffectIds.STATUS_STAGGERED:
                // Stun and stagger disable the same handlers as a non-boss freeze.
                if (attackHandler) {
                    attackHandler.enabled = false;
                    attackHandler.StopAllCoroutines();
                }
                if (movementHandler) { // or set to child MOVEMENT
                    movementHandler.enabled = false;
                }
                if (aiHandler) { // or set to child AI
                    aiHandler.stopAnimation();
                    aiHandler.enabled = false;
                }
                break;
        }
    }

    // check if any effect is active
    public bool isEffectActive(StatusEffectIds id) {
        var e = getEffect(id);
        if (e == null) {
            return false;
        }
        return e.isActive();
    }

    // check if this is currently suffering a status effect
    public bool hasActiveEffect() {
        foreach (var e in effects) {
            if (e.isActive()) {
                return true;
            } 
        }
        return false;
    }

    // called when effect ends, this is the place to undo the changes done at effect start
    public void effectEnded(StatusEffectIds effect) {
        // Only these three ids change anything; any other id leaves the handlers as they are.
        switch (effect) {
            case StatusEffectIds.STATUS_FROZEN:
            case StatusEffectIds.STATUS_STUNNED:
            case StatusEffectIds.STATUS_STAGGERED:
                if (attackHandler) {
                    attackHandler.enabled = true;
                }
                if (movementHandler) {
                    movementHandler.enabled = true;
                }
                if (aiHandler) {
                    aiHandler.startAnimation();
                    aiHandler.enabled = true;
                }
                // The undo divides by the reciprocal, so a factor of 2 gives 0.5 and multiplies
                // speeds back by 2. Zeroing the factor lets the next boss freeze slow the target
                // again.
                if (effect == StatusEffectIds.STATUS_FROZEN) {
                    var e = getEffect(effect);
                    if (e != null && e.slowdownFactor != 0) {
                        applySlowdownEffect(1f / e.slowdownFactor);
                        e.slowdownFactor = 0;
                    }
                }
                break;
        }
    }

    void Update() {
        // can happen that this is called before Start
        if (aiHandler == null) {
            aiHandler = GetComponent<AIHandler>();
        }

        // For each effect, every frame: the owner's death ends it, an active effect deals damage,
        // and an inactive one with shouldFinish set is cleaned up.
        foreach (var e in effects) {
            if (healthHandler && healthHandler.isDead()) {
                e.end();
            }

            if (e.isActive()) {
                // Damage is total dps times deltaTime, so it accrues per second regardless of
                // frame rate; for example, 10 dps over a 0.02 s frame deals 0.2.
                var totalDps = e.getTotalDps();

                if (healthHandler && totalDps > 0) {
                    // The active weapon id is passed only when the stored attacker is the level's
                    // player.
                    var weapon = string.Empty;
                    if (_attacker == LevelController.Instance.player) {
                        weapon = GameData.Instance.getActiveWeapon().id.ToString();
                    }
                    healthHandler.getHit(Vector3.zero, totalDps * Time.deltaTime, e.damageType, _attacker, false, weapon);
                }
            } else {
                // Clearing shouldFinish first makes the cleanup run once for each ending.
                if (e.shouldFinish) {
                    e.shouldFinish = false;
                    if (e.effect) {
                        e.effect.SetActive(false);
                    }
                    effectEnded(e.id);
                }
            }
        }
    }

    /// <summary>
    /// Undoes every effect unconditionally, so the handlers are re-enabled and AI animation
    /// restarts even for effects that were never active.
    /// </summary>
    public void reset() {
        foreach (var e in effects) {
            e.shouldFinish = false;
            if (e.effect) {
                e.effect.SetActive(false);
            }
            // The undo runs before end, which clears the freeze slowdown factor it reverses.
            effectEnded(e.id);
            e.end();
        }
    }
}
