/*
 * Runs a boss cone breath attack as a timed coroutine hosted by LevelController.Instance. The
 * parent first turns toward the target. For Duration seconds it then shows planet-specific flame
 * particles shaped to ConeLength and ConeAngle, shakes the camera, plays the roar sound and
 * damages friendly objects in the cone. Damage continues for PostRoar seconds after the roar
 * animation stops. The particles are then stopped and destroyed after a delay on a separate
 * coroutine, and callActionEnded is raised; StopAction instead halts the routine and removes the
 * particles at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoConeBreathAction")]
public class RhinoConeBreathAction : BossAction
{
    [Header("Skill configuration")]
    [Range(5,10)]
    public float ConeLength = 5f;
    [Range(10,60)]
    public float ConeAngle = 30;
    public float Duration;
    [Tooltip("This means how much damage will be applied in a cone of breath for each DamageInterval")]
    public float DamagePerSecond;

    [Header("Action steps timing")]
    public float PrepareToRoar = 0.5f;
    public float PostRoar = 0.5f;
    public SoundIds RoarSoundId = SoundIds.SOUND_NONE;

    [Header("Additional settings")]
    public bool CameraShake;
    public float CameraShakeStrength;
    [Tooltip("0 means that shake will last the whole action duration")]
    public float OverrideActionDurationWithTimeLimitedShake = 0.00f;

    [Header("Required prefabs/configs")]
    public GameObject FlameParticlesDesertPrefab;
    public GameObject FlameParticlesJunglePrefab;
    public GameObject FlameParticlesArcticPrefab;
    [Tooltip("0 to Destroy immediatelly")]
    [Range(0,5)]
    public float StopParticlesAndDestroyAfterDelay = 0f;

    //Control/non-configurable
    GameObject flameParticles;
    Coroutine coroutine;
    ParticleSystem ps;

    /// <summary>
    /// Used only as the fixed Slerp step in RotateToTarget, while ActionTime advances by frame
    /// time.
    /// </summary>
    float UpdateTime = 0.01f;
    float ActionTime;
    Animator animator;
    WaitForSeconds UpdateWaitTime = new WaitForSeconds(0.01f);
    /// <summary>
    /// Guards the one-time start of particles, shake and sound, and the one-time end of the roar
    /// animation. It is not reset in StartAction.
    /// </summary>
    bool IsRoaring = false;
    float RotateToTargetSpeed;
    GameObject _parent;
    GameObject _target;
    

    public override void Initialize()
    {
        
    }

   

    /// <summary>
    /// Target must be non-null, since RotateToTarget and applyBreathDamage read it. The parent
    /// needs an Animator and a ChargeIndicatorArrows.
    /// </summary>
    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        _target = target;
        ActionTime = 0;
        animator = parent.GetComponent<Animator>();
        animator.SetBool("IsMoving",false);
        animator.SetBool("IsRoaring", true);

        RotateToTargetSpeed = parent.GetComponent<ChargeIndicatorArrows>().RotateToTargetSpeed;
        coroutine = LevelController.Instance.StartCoroutine(actionRoutine(parent));

    }
    void StartParticles(GameObject parent)
    {

        switch (GameData.Instance.getSessionPlanet())
        {
            case PlanetIds.PLANET_DESERT:
                flameParticles = Instantiate(FlameParticlesDesertPrefab, parent.transform,false);
                break;
            case PlanetIds.PLANET_JUNGLE:
                flameParticles = Instantiate(FlameParticlesJunglePrefab, parent.transform,false);
                break;
            case PlanetIds.PLANET_ICE:
                flameParticles = Instantiate(FlameParticlesArcticPrefab, parent.transform,false);
                break;
            // Any other planet uses the arctic prefab.
            default:
                flameParticles = Instantiate(FlameParticlesArcticPrefab,parent.transform,false);
                break;
        }
        
        ps = flameParticles.GetComponent<ParticleSystem>();
        // Writes through the shape module go straight to the particle system, so the cone matches
        // the damage check.
        var Shape  = ps.shape;
        Shape.length = ConeLength;
        Shape.angle = ConeAngle;
        // Local offset (0, 0.3, 1): one unit forward and slightly up in the parent's space, since
        // the instance was parented without keeping world position.
        flameParticles.transform.localPosition = (Vector3.forward + Vector3.up * 0.3f);
    }
    void RotateToTarget()
    {
        Quaternion LookRotation = Quaternion.LookRotation(_target.transform.position - _parent.transform.position);
        _parent.transform.rotation = Quaternion.Slerp(_parent.transform.rotation, LookRotation, UpdateTime * RotateToTargetSpeed);
    }

    IEnumerator actionRoutine(GameObject parent)
    {
        while(true)
        {
            ActionTime +=  UnityEngine.Time.deltaTime;

            // Example: PrepareToRoar 0.5, Duration 2, PostRoar 0.5 turn the parent until 0.5 s,
            // roar from 0.5 to 2.5 s, keep damaging until 3.0 s, and finish on the first pass past
            // 3.0 s.
            if(ActionTime < PrepareToRoar)
            {
                RotateToTarget();  
            }
            else
            if(ActionTime < (PrepareToRoar + Duration))
            {
                if(!IsRoaring)
                {
                    IsRoaring = true;
                    StartParticles(parent);
                    StartCameraShake(parent);

                    if(RoarSoundId != SoundIds.SOUND_NONE)
                    {
                        AudioManager.Instance.playSound(RoarSoundId);
                    }
                }
                RotateToTarget();                    
                applyBreathDamage(parent);
            }
            else   
            if(ActionTime < (PrepareToRoar + Duration + PostRoar) )
            {
                if(IsRoaring)
                {
                    animator.SetBool("IsRoaring", false);
                    IsRoaring = false;

                    if(CameraShake && CameraShakeStrength > 0 && OverrideActionDurationWithTimeLimitedShake == 0f)
                    {
                        GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>().stopShake();
                    }
                }
                

                // The particles still exist during post-roar, so the cone check keeps dealing
                // damage.
                applyBreathDamage(parent);
            }
            else
            {
                animator.SetBool("IsMoving",true);
                if(ps != null)
                {
                    ps.Stop();
                }

                // The delay runs on its own coroutine, so the action can end before destruction; a
                // delay of 0 destroys after a zero wait.
                LevelController.Instance.StartCoroutine(DestroyFlameParticlesAfterDelay(StopParticlesAndDestroyAfterDelay));

                // Cleared so that a later StopAction does not try to stop a finished routine.
                coroutine = null;
                callActionEnded();
                break;
            }

            yield return UpdateWaitTime;
        }
    }
    
    void StartCameraShake(GameObject parent)
    {
        if(CameraShake && CameraShakeStrength > 0)
        {
            float TimeToShake = Duration;
            if(OverrideActionDurationWithTimeLimitedShake > 0)
            {
                TimeToShake = OverrideActionDurationWithTimeLimitedShake;
            }

            // Shake is requested for twice TimeToShake. For example, Duration 2 with no override
            // gives 4 s, which is cut by stopShake when post-roar begins; override 1 gives 2 s and
            // passes 1 to stopShake.
            GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>().shake(TimeToShake * 2,CameraShakeStrength,parent.transform.position);
            if(OverrideActionDurationWithTimeLimitedShake > 0)
            {
                GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>().stopShake(TimeToShake);
            }
        }
    }

    void applyBreathDamage(GameObject parent)
    {
        if(flameParticles != null)
        {
            // The cone is measured from the flame particles' transform, so it only works while
            // particles exist.
            List<ObjectInfo> objectsInCone = LevelInfo.Instance.GetObjectsInConeWithHealthHandler(flameParticles.transform,ConeAngle,ConeLength);
            for(int i = 0;i < objectsInCone.Count;i++)
            {
                ObjectInfo target = objectsInCone[i];
                if(target.healthHandler.type == HealthType.TYPE_FRIENDLY)
                {
                    // The ray starts at the parent's ground position at height 0.1 and aims at
                    // _target, not at the object being checked; its length is ConeLength.
                    Vector3 TargetDirVector = (_target.transform.position - parent.transform.position);
                    Vector3 DirVector = TargetDirVector.normalized;
                    DirVector= new Vector3(DirVector.x,0.1f,DirVector.z);
                    
                    Vector3 RayCastStartPoint = new Vector3(parent.transform.position.x,0.1f,parent.transform.position.z);
                    RaycastHit hit;
                    // If the ray hits something, damage applies only when the first collider is
                    // _target; if it hits nothing, damage applies.
                    if (Physics.Raycast(RayCastStartPoint, DirVector, out hit, ConeLength))
                    {

                        if(hit.collider.gameObject == _target.gameObject)
                        {
                            // Damage per pass is DamagePerSecond × frame time, e.g. 20 × 0.02 =
                            // 0.4.
                            target.healthHandler.getHit(Vector3.zero,DamagePerSecond * UnityEngine.Time.deltaTime,DamageType.TYPE_DEFAULT,parent,false,string.Empty);
                        }
                    }
                    else
                    {
                        objectsInCone[i].healthHandler.getHit(Vector3.zero,DamagePerSecond * UnityEngine.Time.deltaTime,DamageType.TYPE_DEFAULT,parent,false,string.Empty);
                    }
                }
            }
        }
    }
    IEnumerator DestroyFlameParticlesAfterDelay(float delay)
    {
        // Captured before the wait so that later changes to flameParticles do not change which
        // object is destroyed.
        GameObject particles = flameParticles;
        yield return new WaitForSeconds(delay);
        Destroy(particles);
    }

    public override void AnimationEvent(string param)
    {

    }

    /// <summary>
    /// Does not call callActionEnded; it resets the roar animation only when a roar is in progress.
    /// </summary>
    public override void StopAction()
    {
        if(coroutine != null)
        {
            LevelController.Instance.StopCoroutine(coroutine);
        }
        if(IsRoaring)
        {
            IsRoaring = false;
            animator.SetBool("IsRoaring", false);
        }
        if(flameParticles)
        {
            Destroy(flameParticles);
        }
      
        
    }
}
