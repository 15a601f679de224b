/*
 * Runs a timed stomp attack with wind-up, attack and recovery phases of random length. StartAction
 * clears the animator flags, rolls the three durations, starts the phase coroutine and draws a
 * fading red circle at AttackDistanceMax. The coroutine fires the "Stomp" trigger once in the
 * attack phase. The animation then calls back into AnimationEvent with a "RhinoStomp" parameter,
 * which spawns scaled particles and damages friendly objects inside the radius. The particles are
 * removed when the coroutine ends or when StopAction runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoRangeAttackPlayerAction")]
public class RhinoRangeAttackPlayerAction : BossAction
{
    public float PreAttackTimeMin = 1f;
    public float PreAttackTimeMax = 2f;
    private float PreAttackTime = 1f;

    public float AttackTimeMin = 1f;
    public float AttackTimeMax = 2f;
    private float AttackTime;

    public float PostAttackTimeMin = 2f;
    public float PostAttackTimeMax = 3f;
    private float PostAttackTime;

    /// <summary>
    /// Damage falls off between these radii: anything within AttackDistanceMin takes the curve's
    /// value at 0, and nothing beyond AttackDistanceMax is hit.
    /// </summary>
    public float AttackDistanceMin = 5f;
    public float AttackDistanceMax = 15f;

    /// <summary>
    /// Sampled over 0 to 1, where 0 is AttackDistanceMin and 1 is AttackDistanceMax.
    /// </summary>
    public AnimationCurve AttackDamageAmountCurve;

    public GameObject AttackParticlePrefab;
    private GameObject AttackParticles;

    private Animator animator;

    private Coroutine movementCoroutine;

    private TargetChaseHandler targetChaseHandler;

    private GameObject _parent;
    private GameObject _target;
    private float ActionTime;
    private bool Attacked;

    /// <summary>
    /// Phase time advances by this nominal step rather than by measured time, so it must match the
    /// wait below.
    /// </summary>
    private float UpdateTime = 0.1f;
    private WaitForSeconds UpdateWaitTime = new WaitForSeconds(0.1f);

    public override void Initialize()
    {

    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        _target = target;
        animator = parent.GetComponent<Animator>();

        animator.SetBool("IsMoving", false);
        animator.SetBool("IsStunned", false);
        animator.SetBool("IsPreCharging", false);
        animator.SetBool("IsCharging", false);

        // Reset so each run fires the stomp trigger exactly once.
        Attacked = false;

        PreAttackTime = Random.Range(PreAttackTimeMin, PreAttackTimeMax);
        AttackTime = Random.Range(AttackTimeMin, AttackTimeMax);
        PostAttackTime = Random.Range(PostAttackTimeMin, PostAttackTimeMax);
        ActionTime = 0f;

        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

        DrawRangeCircle();
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        // Example: with a wind-up of 1.5, an attack of 1.2 and a recovery of 2.5, the trigger
        // fires on the first step reaching 1.5, and the loop breaks once the accumulated time
        // reaches 5.2.
        while (true)
        {
            ActionTime += UpdateTime;

            if (ActionTime >= PreAttackTime &&
                ActionTime < PreAttackTime + AttackTime)
            {
                if (!Attacked)
                {
                    animator.SetTrigger("Stomp");
                    // The coroutine waits one frame after setting the trigger before clearing
                    // trigger state, so the animator can see "Stomp".
                    yield return new WaitForEndOfFrame();
                    animator.SetTrigger("");
                    Attacked = true;
                }
            }
            else if (ActionTime < PreAttackTime + AttackTime + PostAttackTime)
            {
            }
            else
            {
                break;
            }

            yield return UpdateWaitTime;
        }

        if (AttackParticles != null)
        {
            Destroy(AttackParticles);
        }
        
        callActionEnded();
    }

    void RescaleParticleSystem(GameObject Obj, float ScaleMultiplier)
    {
        Vector3 localScale = Obj.transform.localScale;
        Obj.transform.localScale = localScale * ScaleMultiplier;
    }

    public override void AnimationEvent(string param)
    {
        // The null check limits spawning and damage to once per run, because AttackParticles is
        // destroyed when the run ends.
        if (param.Contains("RhinoStomp") && AttackParticles == null && AttackParticlePrefab != null)
        {
            AttackParticles = Instantiate(AttackParticlePrefab, _parent.transform);

            float scale;
            // The scale comes from the attack radius divided by 3.5; for a radius of 15 it is
            // about 4.29. The child at index 1 keeps a scale of 1.
            scale = (AttackDistanceMax / 3.5f);

            if (scale != 1f)
            {
                int childs = AttackParticles.transform.GetChildCount();
                for (int i = 0; i < childs; i++)
                {
                    if (i == 1)
                        RescaleParticleSystem(AttackParticles.transform.GetChild(i).gameObject, 1f);
                    else
                        RescaleParticleSystem(AttackParticles.transform.GetChild(i).gameObject, scale);
                }
            }

            List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(_parent.transform.position, AttackDistanceMax);

            foreach (ObjectInfo objectInfo in objectsInArea)
            {
                // Only objects whose HealthHandler type is TYPE_FRIENDLY take damage.
                if (objectInfo.healthHandler && objectInfo.healthHandler.type == HealthType.TYPE_FRIENDLY)
                {
                    ApplyObjectDamage(objectInfo.obj);
                }
            }
        }
    }

    public override void StopAction()
    {
        if (movementCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(movementCoroutine);

            if (AttackParticles != null)
            {
                Destroy(AttackParticles);
            }
        }
    }

    private void ApplyObjectDamage(GameObject target)
    {
        float dImpact = Vector3.Distance(_parent.transform.position, target.transform.position);
        // The distance is checked again against the exact radius before any damage is applied.
        if (dImpact <= AttackDistanceMax)
        {
            HealthHandler hHandler = target.gameObject.GetComponent<HealthHandler>();
            float dmg = 0f;
            if (dImpact <= AttackDistanceMin)
            {
                dmg = AttackDamageAmountCurve.Evaluate(0f) * GameData.Instance.GetDifficultyManager().GetDamageCurveMultiplier();
            }
            else
            {
                // Example: with a minimum of 5, a maximum of 15 and a distance of 10, the curve is
                // sampled at 0.5, then scaled by the difficulty multiplier.
                float curveMultiplier = AttackDamageAmountCurve.Evaluate((dImpact - AttackDistanceMin) / (AttackDistanceMax - AttackDistanceMin));
                dmg = curveMultiplier * GameData.Instance.GetDifficultyManager().GetDamageCurveMultiplier();
            }

            hHandler.getHit(Vector3.zero, dmg, DamageType.TYPE_DEFAULT, target, false, string.Empty);
        }
    }

    private LineRenderer _lineRenderer;
    private int _numberOfSegments;
    private Vector3[] _positions;

    void DrawRangeCircle()
    {
        _lineRenderer = _parent.GetComponent<LineRenderer>();

        // Ten segments are used per whole unit of radius, plus ten more; a radius of 15 gives 160
        // segments and 161 points, and the last point closes the loop.
        _numberOfSegments = 10 * Mathf.FloorToInt(AttackDistanceMax) + 10;
        _positions = new Vector3[_numberOfSegments + 1];
        for (int i = 0; i <= _numberOfSegments; i++)
        {
            float degree = 360 * ((float)i / (float)_numberOfSegments);
            // The points are offsets of radius AttackDistanceMax, rotated about the up axis from
            // the parent's forward direction; the parent's position is not added to them.
            Vector3 rotatedPosition = Quaternion.AngleAxis(degree, Vector3.up) * _parent.transform.forward * AttackDistanceMax;
            _positions[i] = rotatedPosition;
        }

        _lineRenderer.positionCount = _numberOfSegments + 1;
        _lineRenderer.SetPositions(_positions);

        _lineRenderer.startColor = Color.red;
        _lineRenderer.endColor = Color.red;

        // This coroutine is not stored, so StopAction does not stop it.
        LevelController.Instance.StartCoroutine(LineFlash());
    }

    IEnumerator LineFlash()
    {
        Color startCol = _lineRenderer.startColor;
        Color endCol = _lineRenderer.endColor;

        // This is the alpha lost per 0.1-second tick, so the fade takes PreAttackTime + 0.75
        // seconds; a wind-up of 1.5 gives 1/22.5, about 0.044 per tick.
        var timeEqui = 1f/((PreAttackTime + 0.75f) / UpdateTime);

        while (startCol.a > 0f)
        {
            startCol.a -= timeEqui;
            endCol.a -= timeEqui;

            _lineRenderer.startColor = startCol;
            _lineRenderer.endColor = endCol;

            yield return UpdateWaitTime;
        }
    }
}
