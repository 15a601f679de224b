/*
 * Runs a boss charge attack as a timed state machine inside one coroutine hosted by
 * LevelController.Instance. In the pre-charge phase the parent turns toward the target while
 * arrows are shown. In the charge phase homing and collision components are added to the parent. A
 * stun phase follows either a reported collision or the end of charge time. The collision
 * components call back into PreChargeHitRegisteredAction and HitRegisteredAction, which share
 * ActionTime, IsStunned and StunTime with the coroutine. StartAction must run before the other
 * members, since it captures the parent, target and animator they use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoChargeToPlayerAction")]
public class RhinoChargeToPlayerAction : BossAction
{
    [Header("Pre Charge")]
    public float PreChargeTimeMin = 0.5f;
    public float PreChargeTimeMax = 2f;
    /// <summary>
    /// Rolled between the Min and Max fields on every StartAction, so the initializer only matters
    /// before the first start; ChargeTime and ChargeSpeed below work the same way.
    /// </summary>
    private float PreChargeTime = 1f;

    [Header("Charge")]
    public float ChargeTimeMin = 2f;
    public float ChargeTimeMax = 4f;
    private float ChargeTime = 2f;

    public float ChargeSpeedMin = 5f;
    public float ChargeSpeedMax = 10f;
    private float ChargeSpeed = 5;

    public float Damage = 20f;

    public float InStunHitDamageMultiplier = 1f; //Enemy will get different damage during stun-mode ( after charging ). This is used for calculating the damage taken

    [Header("Stun")]
    public float StunAfterCollisionTimeMin = 3f;
    public float StunAfterCollisionTimeMax = 5f;
    public float StunAfterFatigueTimeMin = 1f;
    public float StunAfterFatigueTimeMax = 2f;

    public GameObject StunParticlePrefab;
    private GameObject StunParticles;
    public Vector3 StunParticlePrefabPossition = Vector3.zero;
    public Vector3 StunParticleScale = Vector3.one;
    /// <summary>
    /// Used as Euler angles in degrees for the particles' local rotation.
    /// </summary>
    public Vector3 StunParticleRotation = Vector3.one;

     public SoundIds StunSound = SoundIds.SOUND_NONE;
    public bool LoopStunSound = false;

    [Header("Other")]
    public float CollishionCammeraShakeStrength = 3f;
    public float CollishionCammeraShakeTime = 0.35f;
    [Space]
    public float PlayerRecoilTime = 0.5f;
    public float PlayerRecoilSpeed = 5f;

    /// <summary>
    /// Stun length measured against ActionTime after StartStunMode resets it to 0; holds either the
    /// collision roll or the fatigue roll depending on how the stun began.
    /// </summary>
    private float StunTime;
    private float StunCollisionTime;
    private float StunFatigueTime;
    private bool IsStunned = false;
    /// <summary>
    /// Must match the WaitForSeconds below; it is used as the per-iteration rotation step, while
    /// ActionTime advances by the real elapsed time.
    /// </summary>
    private float UpdateTime = 0.01f;
    private WaitForSeconds UpdateWaitTime = new WaitForSeconds(0.01f);

    private Animator animator;
    private Coroutine movementCoroutine;
    private GameObject _parent;
    private GameObject _target;
    Vector3 TargetPosition;
    float ActionTime;
    HomingMovementHandler HomingHandler;
    RhinoCollisionDetectionHandler CollisionDetectionHandler;
    RhinoPreChargeCollisionDetectionHandler PreChargeCollisionDetectionHandler;
    CameraFollow CamFollowHandler;
    RhinoCollisionMovingPlayer _rhinoCollisionMovingPlayer;

    float RotateToTargetSpeed;

    public override void Initialize() {}

    /// <summary>
    /// Target is dereferenced at once, so it must be non-null despite the default. The parent needs
    /// an Animator and a ChargeIndicatorArrows; a HealthHandler is optional.
    /// </summary>
    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        _target = target;
        TargetPosition = target.transform.position;
        PreChargeTime = UnityEngine.Random.Range(PreChargeTimeMin,PreChargeTimeMax);
        ChargeTime = UnityEngine.Random.Range(ChargeTimeMin,ChargeTimeMax);
        
        ChargeSpeed = UnityEngine.Random.Range(ChargeSpeedMin,ChargeSpeedMax);
        StunCollisionTime = UnityEngine.Random.Range(StunAfterCollisionTimeMin,StunAfterCollisionTimeMax);
        StunFatigueTime =  UnityEngine.Random.Range(StunAfterFatigueTimeMin,StunAfterFatigueTimeMax);

        animator = parent.GetComponent<Animator>();
        animator.SetBool("IsMoving", false);
        animator.SetBool("IsPreCharging", true);

        ActionTime = 0;
        RotateToTargetSpeed = parent.GetComponent<ChargeIndicatorArrows>().RotateToTargetSpeed;

        // The coroutine runs on LevelController.Instance, so StopAction has to stop it there
        // through movementCoroutine.
        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent,target));

        // Added only when none is alive; while it exists, any contact it reports during pre-charge
        // ends the action through PreChargeHitRegisteredAction.
        if(PreChargeCollisionDetectionHandler == null)
        {
            PreChargeCollisionDetectionHandler = parent.AddComponent<RhinoPreChargeCollisionDetectionHandler>();
            PreChargeCollisionDetectionHandler.OnCollisionStayAction = PreChargeHitRegisteredAction;
        }
    }
    IEnumerator actionCoroutine(GameObject parent,GameObject target = null)
    {
        while(true)
        {
            // This counts real elapsed frame time, so phases follow the configured seconds.
            ActionTime += Time.deltaTime;
            if(!IsStunned)
            {
                // Example: PreChargeTime 1.2 and ChargeTime 3 give aiming from 0 to 1.2 s,
                // charging from 1.2 to 4.2 s, then a fatigue stun.
                if(ActionTime < PreChargeTime)
                {
                    animator.SetBool("IsPreCharging", true);
                    animator.SetBool("IsCharging", false);
                    parent.GetComponent<ChargeIndicatorArrows>().Show(target);
                    Quaternion LookRotation = Quaternion.LookRotation(_target.transform.position - parent.transform.position);
                    // The Slerp factor is a fixed step per iteration, e.g. 0.01 × 5 = 0.05,
                    // covering 5% of the remaining angle each pass.
                    parent.transform.rotation = Quaternion.Slerp(parent.transform.rotation, LookRotation, UpdateTime * RotateToTargetSpeed);
                }
                else 
                if(ActionTime >= PreChargeTime && ActionTime < PreChargeTime + ChargeTime )
                {
                    // Removed when the charge starts so that contacts during the charge no longer
                    // end the action as a pre-charge hit.
                    if(PreChargeCollisionDetectionHandler != null)
                    {
                        Destroy(PreChargeCollisionDetectionHandler);
                    }

                    parent.GetComponent<ChargeIndicatorArrows>().Hide();

                    // This branch runs every iteration, so the null checks make sure each
                    // component is added once per charge.
                    if(HomingHandler == null)
                    {
                        HomingHandler = parent.AddComponent<HomingMovementHandler>();
                        HomingHandler.target = target.gameObject;
                        HomingHandler.speed = ChargeSpeed;
                        HomingHandler.AngularSpeed = 40f;
                        HomingHandler.MaxHomingAngle = 45f;
                    }
                    if(CollisionDetectionHandler == null)
                    {
                        CollisionDetectionHandler = parent.AddComponent<RhinoCollisionDetectionHandler>();
                        CollisionDetectionHandler.DamageAmount = Damage;
                        CollisionDetectionHandler.HitRegisteredAction = HitRegisteredAction;
                    }
                
                    animator.SetBool("IsPreCharging", false);
                    animator.SetBool("IsCharging", true);
                    // Reset to the fatigue roll each pass; a collision goes through StartStunMode
                    // instead, which sets the collision roll.
                    StunTime = StunFatigueTime;
                }
                else
                {
                    // Charge time ran out with no hit. StartStunMode sets StunTime to the
                    // collision roll, and the next line overwrites it with the fatigue roll;
                    // swapping the two lines would give a fatigue stun the collision length.
                    StartStunMode();
                    StunTime = StunFatigueTime;
                }
            }
            else 
            {
                // ActionTime was reset to 0 when the stun began, so this counts from the start of
                // the stun.
                if(ActionTime < StunTime)
                {
                    // Called every pass, but it only instantiates when no stun particles exist
                    // yet.
                    ShowStunVFX(parent);
                }
                else 
                {
                    // Stun over: the state is cleared and the damage multiplier restored to 1
                    // before the end is signalled and the loop exits.
                    ActionTime = 0;
                    IsStunned = false;
                    animator.SetBool("IsStunned", false);
                    HideStunVFX();
                    ApplyInStunDamageMoltiplier(1f);
                    callActionEnded();
                    break;
                }
            }
            yield return UpdateWaitTime;
        }
    }

    /// <summary>
    /// Acts only while still inside pre-charge time; it ends the action with neither a charge nor a
    /// stun.
    /// </summary>
    void PreChargeHitRegisteredAction()
    {
        if( ActionTime < PreChargeTime)
        {
            animator.SetBool("IsPreCharging",false);
            if(PreChargeCollisionDetectionHandler != null)
            {
                Destroy(PreChargeCollisionDetectionHandler);
            }
            ActionTime = 0;
            IsStunned = false;
            animator.SetBool("IsStunned", false);
            // Tears down the coroutine, handlers and arrows before the end is reported.
            StopAction();
            callActionEnded();
        }
    }
    /// <summary>
    /// Player hits arrive with a nonzero direction and the player's health, and wall hits with a
    /// zero vector and negative infinity. Recoil is therefore applied only to a player that is
    /// still alive.
    /// </summary>
    void HitRegisteredAction(Vector3 ChargeCollisionVector,float TargetHealthLevel)
    {
       
        if(ChargeCollisionVector != Vector3.zero && TargetHealthLevel > 0)
        {
            _rhinoCollisionMovingPlayer = _target.AddComponent<RhinoCollisionMovingPlayer>();
            _rhinoCollisionMovingPlayer.MovementDirection = ChargeCollisionVector;
            _rhinoCollisionMovingPlayer.MovementTime = PlayerRecoilTime;
            _rhinoCollisionMovingPlayer.MovementSpeed = PlayerRecoilSpeed;
        }

        if(CollishionCammeraShakeStrength > 0)
        {
            if(CamFollowHandler == null)
            {
                CamFollowHandler = GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>();
            }
            // Shake is centred on TargetPosition, the target's position captured at StartAction,
            // not on its current position.
            CamFollowHandler.shake(CollishionCammeraShakeTime,CollishionCammeraShakeStrength,TargetPosition);
        }     
        // Any reported hit ends the charge with a collision-length stun; the coroutine sees
        // IsStunned on its next pass.
        StartStunMode();

    }
    public override void AnimationEvent(string param)
    {

    }

    /// <summary>
    /// Does nothing until a coroutine has been started. Removes every added component, hides arrows
    /// and stun VFX, and resets the multiplier, but does not call callActionEnded.
    /// </summary>
    public override void StopAction()
    {
        if (movementCoroutine != null)
        {
            HideStunVFX();
            IsStunned = false;
            animator.SetBool("IsStunned", false);
            animator.SetBool("IsCharging", false);
            animator.SetBool("IsPreCharging", false);
            if(HomingHandler !=  null)
            {
                Destroy(HomingHandler);
            }
            if(CollisionDetectionHandler !=  null)
            {
                Destroy(CollisionDetectionHandler);
            }
            if(PreChargeCollisionDetectionHandler != null)
            {
                Destroy(PreChargeCollisionDetectionHandler);
            }
            LevelController.Instance.StopCoroutine(movementCoroutine);
            _parent.GetComponent<ChargeIndicatorArrows>().Hide();

            ApplyInStunDamageMoltiplier(1f);
        }
    }

    /// <summary>
    /// Removes only the charge-phase components; the pre-charge handler is destroyed elsewhere.
    /// </summary>
    void ClearHandlers()
    {
        if(HomingHandler !=  null)
        {
            Destroy(HomingHandler);
        }
        if(CollisionDetectionHandler !=  null)
        {
            Destroy(CollisionDetectionHandler);
        }
    }

    /// <summary>
    /// ActionTime restarts at 0 so the stun is timed from now; StunTime defaults to the collision
    /// roll.
    /// </summary>
    void StartStunMode()
    {
        ClearHandlers();
        IsStunned = true;
        ActionTime = 0;
        StunTime = StunCollisionTime;
        animator.SetBool("IsStunned", true);
        animator.SetBool("IsCharging", false);

        ApplyInStunDamageMoltiplier(InStunHitDamageMultiplier);
    }

    /// <summary>
    /// Does nothing when the parent has no HealthHandler.
    /// </summary>
    void ApplyInStunDamageMoltiplier(float Value)
    {
        HealthHandler Health = _parent.GetComponent<HealthHandler>();
        if(Health != null)
        {
            Health.StunModeHitDamageMultiplier = Value;
        }
    }

    /// <summary>
    /// Mounts the particles on ChargeStunParticlesBoneMountObject when it is set, otherwise on the
    /// parent root, and applies the configured local offset, rotation and scale.
    /// </summary>
    void ShowStunVFX(GameObject parent)
    {
        if(StunParticles == null && StunParticlePrefab != null) 
        {
            Transform mountpoint = parent.transform;
            GameObject ParticlesBone = parent.GetComponent<ChargeIndicatorArrows>().ChargeStunParticlesBoneMountObject;
            if(ParticlesBone != null)
            {
                mountpoint = ParticlesBone.transform;
            }


            StunParticles = Instantiate(StunParticlePrefab,mountpoint);

            StunParticles.transform.localPosition = StunParticlePrefabPossition;
            StunParticles.transform.localRotation = Quaternion.Euler(StunParticleRotation);

            StunParticles.transform.localScale = StunParticleScale;

            // A looping sound is started from its specs and stopped later in HideStunVFX; a
            // non-looping sound is played by id and never stopped.
            if(StunSound != SoundIds.SOUND_NONE)
            {
                if(LoopStunSound)
                {
                    SoundSpecs specs = ListConfig<SoundSpecs,SoundIds>.getSpecs(StunSound);
                    AudioManager.Instance.playSound(specs, false, 1f);
                }
                else
                {
                    AudioManager.Instance.playSound(StunSound);
                }
            }
           
        }
    }
    void HideStunVFX()
    {
        // The looping sound is stopped only when particles exist, because it was started alongside
        // them.
        if(StunParticles != null)
        {
            if(StunSound != SoundIds.SOUND_NONE && LoopStunSound)
            {
                AudioManager.Instance.stopSoundLoop(StunSound);
            }

            Destroy(StunParticles);
        }
    }
}
