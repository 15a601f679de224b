/*
 * When the target is farther than TargetDistance, the frog jumps toward it by means of an added
 * TargetChaseHandler, leaving a damaging poison cloud on each cycle. Otherwise the action ends at
 * once. The coroutine polls the animator so the chase moves the frog only while the
 * Enemy_Frog_Jump state plays. It shakes the camera after each cycle that ends in that state and
 * exits once within TargetDistance. Finish removes the chase handler and stops the coroutine, both
 * at the normal end and from StopAction. Initialize must run first to load the poison cloud prefab
 * from Resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FrogChasePlayerAction")]
public class FrogChasePlayerAction : BossAction
{
    public float TargetDistance = 8;
    public float SpeedModifier = 1;
    public float PoisonCloudDuration = 10;
    private TargetChaseHandler targetChaseHandler;
    public float PoisonCloudDamagePerSecond = 10;
    private GameObject _parent;
    private Animator animator;
    private Coroutine movementCoroutine;
    private CameraFollow cameraFollow;
    private GameObject frogPoisonCloud;

    public SoundIds PoisonCloudSoundId = SoundIds.SOUND_NONE;
    public float MinimumTimeBetweenPoisonCloudSounds = 2;
    /// <summary>
    /// Gates the cloud sound; reset to 0 each run, so the first cloud can sound once Time.time
    /// exceeds MinimumTimeBetweenPoisonCloudSounds.
    /// </summary>
    private float LastPoisonCloudSoundTime = 0;

    public override void Initialize()
    {
        frogPoisonCloud = Resources.Load<GameObject>("Prefabs/Particles/FrogPoisonCloud");
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        LastPoisonCloudSoundTime = 0;
        _parent = parent;
        // Reads target.transform directly, so a null target is not accepted here.
        float distance = Vector3.Distance(parent.transform.position, target.transform.position);

        if (distance > TargetDistance)
        {
            cameraFollow = GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>();

            animator = parent.GetComponentInChildren<Animator>();
            // SpeedModifier scales both animation playback and chase speed, e.g. 1.5 gives
            // animator speed 1.5 and chase speed 15.
            animator.speed = SpeedModifier;

            // A new chase component is added on each long-range run and removed again by Finish.
            targetChaseHandler = parent.AddComponent<TargetChaseHandler>();
            targetChaseHandler.speed = 10 * SpeedModifier;
            targetChaseHandler.maxDistance = 1;
            targetChaseHandler.minDistance = 0;
            targetChaseHandler.timeCompensationLimit = 0.5f;
            targetChaseHandler.maxTimeCompensation = 4;
            targetChaseHandler.maxAngleDelta = 100f;
            targetChaseHandler.minMovementTime = 0.25f;
            targetChaseHandler.requireLineOfSight = false;

            targetChaseHandler.setTarget(target);

            animator.SetBool("Jump", true);

            movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
        }
        else
        {
            callActionEnded();
        }
    }
    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        while (true)
        {
            // Chase movement is switched on only while the jump state plays, so the frog stays in
            // place between jumps.
            targetChaseHandler.enabled = animator.GetCurrentAnimatorStateInfo(0).IsName("Enemy_Frog_Jump");
            float distance = Vector3.Distance(parent.transform.position, target.transform.position);
            // Checked once per cycle, so the frog may close in somewhat past TargetDistance before
            // stopping.
            if (distance <= TargetDistance)
            {
                break;
            }
            SpawnPoisonCloud(parent);
            // Ten waits of 0.045 / SpeedModifier seconds make one cycle: about 0.45 s at modifier
            // 1 and 0.3 s at 1.5, rechecking the jump state before each wait.
            var waitForSeconds = new WaitForSeconds(0.045f / SpeedModifier);
            for (int i = 0; i < 10; i++)
            {
                targetChaseHandler.enabled = animator.GetCurrentAnimatorStateInfo(0).IsName("Enemy_Frog_Jump");
                yield return waitForSeconds;
            }

            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Enemy_Frog_Jump"))
            {
                // Shakes for 0.3 s at strength 0.8 when a cycle ends mid-jump.
                cameraFollow.shake(0.3f, 0.8f);
            }
        }

        Finish();
        callActionEnded();
    }

    private void SpawnPoisonCloud(GameObject parent)
    {
        var poisonCloud = Instantiate(frogPoisonCloud, parent.transform.position, parent.transform.rotation);
        var particleSystems = poisonCloud.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].Stop();
            ParticleSystem.MainModule psmain = particleSystems[i].main;
            // Duration and start lifetime are both set to the cloud length, while each system is
            // stopped, so particles persist for the whole cloud.
            psmain.duration = PoisonCloudDuration;
            psmain.startLifetime = PoisonCloudDuration;
            particleSystems[i].Play();
        }
        // The damage area has a radius of 10 around the spawn point and lasts 90% of the cloud,
        // e.g. a 10 s cloud deals damage for 9 s.
        var areaDamage = poisonCloud.AddComponent<AreaDamage>();
        areaDamage.Center = parent.transform.position;
        areaDamage.Radius = 10f;
        areaDamage.Duration = PoisonCloudDuration * 0.9f;
        areaDamage.Damage = PoisonCloudDamagePerSecond;
        // Plays only when a sound is set and the minimum gap since the last cloud sound has
        // passed, e.g. with a 2 s gap clouds spawned 0.45 s apart sound at most every 2 s.
        if (PoisonCloudSoundId != SoundIds.SOUND_NONE && Time.time > LastPoisonCloudSoundTime + MinimumTimeBetweenPoisonCloudSounds)
        {
            AudioManager.Instance.playSound(PoisonCloudSoundId);
            LastPoisonCloudSoundTime = Time.time;
        }
    }

    public override void StopAction()
    {
        Finish();
    }

    /// <summary>
    /// Resets the Jump flag, removes the chase handler and stops the movement coroutine, whether
    /// the run ended normally or through StopAction.
    /// </summary>
    private void Finish()
    {
        animator.SetBool("Jump", false);
        if (targetChaseHandler != null)
        {
            GameObject.Destroy(targetChaseHandler);
        }
        if (movementCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
    }

    public override void AnimationEvent(string param)
    {
    }
}
