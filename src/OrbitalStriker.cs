/*
 * Drives a roaming area strike. During startCooldown seconds, the damage ring grows to
 * explosionRadius. After that, the object moves toward the closest priority-adjusted target of
 * targetType, and every interval seconds it deals critical damage to objects of the listed health
 * types inside explosionRadius. In the last strikeDelay seconds before each strike, it takes a
 * pooled effect, shrinks the strike ring from full radius toward zero, and plays a warning sound
 * once. Once the strike count reaches getNumberOfStrikes, the object disables itself. reset
 * restarts the start phase, counters and target.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbitalStriker : MonoBehaviour, IResetable
{
    public int count;
    public float explosionDmg;
    public float explosionRadius;
    /// <summary>
    /// The warning phase begins interval minus strikeDelay seconds after a strike.
    /// </summary>
    [Range(1, 10)]
    public float interval;
    [Tooltip("How long the strike is preparing (visual displayed, can't move)")]
    [Range(1,10)]
    public float strikeDelay;
    public float startCooldown;
    public float movementSpeed;
    public PoolIds explosionEffect;
    public LineRenderer dmgAreaLine;
    public LineRenderer strikeLine;
    public HealthType targetType;
    public HealthType[] damagesTypes;
    public Skill damageIncreaseSkill;
    public Skill strikesIncreaseSkill;

    private int _strikeCount;
    private float _start;
    private float _lastStrike;
    private bool _hasStarted;
    /// <summary>
    /// Ensures the pooled effect is taken once per strike cycle. The strike clears it.
    /// </summary>
    private bool _isEffectSpawned;
    private bool isPoolCreated;

    private GameObject _target;
    private Vector3 pos;
    private GameObject explosion;
    private VFX_laserBeamSize vfx_laserBeamSize;

    private bool IncomingStrikeSoundTriggered;
    public SoundIds IncomingStrikeSound = SoundIds.SOUND_NONE;

    private void Start()
    {
        strikeLine.positionCount = 37;
        dmgAreaLine.positionCount = 37;

        // Creates the pool once per component, sized to its initial size.
        if (!isPoolCreated)
        {
            PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(explosionEffect);
            specs.poolSize = specs.initialPoolSize;

            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
            isPoolCreated = true;
        }
    }

    private void OnEnable()
    {
        if (dmgAreaLine)
        {
            dmgAreaLine.enabled = true;
            dmgAreaLine.positionCount = 37;
            // The ring starts at a tiny radius, so nothing large shows before Update grows it.
            dmgAreaLine.SetPositions(Utils.getCirclePoints(Vector3.zero, 0.01f, 36));
        }

        if (strikeLine)
        {
            strikeLine.enabled = true;
        }
    }

    private void OnDisable()
    {
        if (dmgAreaLine)
        {
            dmgAreaLine.enabled = false;
        }

        if (strikeLine)
        {
            strikeLine.enabled = false;
        }
    }

    private void Update()
    {
        if (_target == null)
        {
            // A new target is searched for whenever none is held.
            _target = LevelInfo.Instance.findClosestPriorityAdjusted(transform.position, targetType);
        }

        if (!_hasStarted)
        {
            // The ring grows with elapsed time. With startCooldown 2 and radius 4, it is 2 after
            // one second.
            dmgAreaLine.SetPositions(Utils.getCirclePoints(Vector3.zero, ((Time.time - _start) / startCooldown) * explosionRadius, 36));

            if (Time.time - _start > startCooldown)
            {
                _hasStarted = true;
                dmgAreaLine.SetPositions(Utils.getCirclePoints(Vector3.zero, explosionRadius, 36));
                // The first interval is counted from the end of the start phase.
                _lastStrike = Time.time;
            }
        }

        if (_hasStarted)
        {
            // With interval 5 and strikeDelay 2, this runs from 3 s to 5 s after the last strike.
            if (Time.time - _lastStrike > interval - strikeDelay && isPoolCreated)
            {
                if (!_isEffectSpawned)
                {
                    pos = transform.position;
                    explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(explosionEffect);
                    explosion.transform.position = pos;
                    vfx_laserBeamSize = explosion.GetComponent<VFX_laserBeamSize>();
                    _isEffectSpawned = true;
                }

                if (vfx_laserBeamSize != null)
                {
                    // The effect's radius is a quarter of the strike ring's radius.
                    vfx_laserBeamSize.setRadiusOfEffect(((interval - (Time.time - _lastStrike) )/(strikeDelay))*explosionRadius*0.25f, interval - strikeDelay);
                }

                // The ring shrinks from explosionRadius to zero. With interval 5, strikeDelay 2
                // and 4 s elapsed, it is half the radius.
                strikeLine.SetPositions(Utils.getCirclePoints(Vector3.zero, ((interval - (Time.time - _lastStrike)) / (strikeDelay)) * explosionRadius , 36));
                strikeLine.enabled = true;

                if (IncomingStrikeSound != SoundIds.SOUND_NONE && !IncomingStrikeSoundTriggered)
                {
                    IncomingStrikeSoundTriggered = true;
                    AudioManager.Instance.playSound(IncomingStrikeSound);
                }
            }

            if (_target != null)
            {

                Vector3 translation = (_target.transform.position - transform.position).normalized * movementSpeed * Time.deltaTime;

                // Closer than one step, the object snaps onto the target instead of overshooting.
                if ((transform.position - _target.transform.position).sqrMagnitude > translation.sqrMagnitude)
                {
                    transform.position += translation;

                    if (explosion)
                    {
                        // The effect moves with the object, so the strike lands where it ends up.
                        explosion.transform.position += translation;
                    }
                }
                else
                {
                    transform.position = _target.transform.position;
                }

                if (!_target.activeSelf)
                {
                    // A target that has gone inactive is dropped, and the next frame picks
                    // another.
                    _target = null;
                }
            }

            if (Time.time - _lastStrike > interval)
            {
                _strikeCount++;
                _lastStrike = Time.time;
                _isEffectSpawned = false;

                // The damage centre is the effect's position.
                pos = explosion.transform.position;

                List<ObjectInfo> objsInArea = LevelInfo.Instance.getObjectsInArea(pos, explosionRadius);

                for (int i = 0; i < objsInArea.Count; i++)
                {
                    ObjectInfo info = objsInArea[i];
                    if (info.healthHandler)
                    {
                        ObjectInfo target = objsInArea[i];
                        if (Utils.isInArray<HealthType>(target.healthHandler.type, damagesTypes))
                        {
                            Vector3 dir = (objsInArea[i].obj.transform.position - pos).normalized;
                            // Targets are pushed away from the centre with a force scaled by 2000.
                            // No source object is given.
                            objsInArea[i].healthHandler.getHit(dir * 2000, getExplosionDamage(), DamageType.TYPE_CRITICAL, null, true, string.Empty);
                        }
                    }
                }
               // Clearing the target makes the next Update pick the closest target again.
               _target = null;

                strikeLine.enabled = false;

                if (IncomingStrikeSound != SoundIds.SOUND_NONE && IncomingStrikeSoundTriggered)
                {
                    // Re-arms the warning sound for the next cycle.
                    IncomingStrikeSoundTriggered = false;
                }
            }
        }
        else
        {
            strikeLine.enabled = false;
        }

        // Checked every frame, including before the start phase ends, so a strike number of zero
        // or less disables the object at once.
        if(_strikeCount >= getNumberOfStrikes())
        {            
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restarts the start phase from now and clears the count, target and effect flag, ready for
    /// reuse.
    /// </summary>
    public void reset()
    {
        _isEffectSpawned = false;
        _lastStrike = 0;
        _start = Time.time;
        _strikeCount = 0;
        _target = null;
        _hasStarted = false;
    }
    public float getExplosionDamage()
    {
        // When a skill is assigned, its damage-upgrade value replaces the inspector value.
        if (damageIncreaseSkill)
        {
            return GameData.Instance.getSkillValue(damageIncreaseSkill.Id, 0, GameData.Instance.getSkills().DamageIncreaseUpgrade);
        }
        else
        {
            return explosionDmg;
        }
    }

    public int getNumberOfStrikes()
    {
        if (strikesIncreaseSkill)
        {
            // The skill value is rounded to a whole count, so 2.6 gives 3 strikes.
            return Mathf.RoundToInt(GameData.Instance.getSkillValue(strikesIncreaseSkill.Id, 0, GameData.Instance.getSkills().StrikesIncreaseUpgrade));
        }
        else
        {
            return count;
        }
    }
}
