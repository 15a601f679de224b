/*
 * Walks the boss to within TargetDistance of a target, using a TargetChaseHandler added at start
 * with a fixed speed of 2. A coroutine on the level controller ramps the "WalkFrontBack" animator
 * value up over half a second and waits for arrival. It then ramps the value back down over
 * another half second, removes the chase component and ends the action. "MovementSound" animation
 * events play footsteps whose volume depends on the player's distance.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/MoveToPlayerAction")]
public class MoveToPlayerAction : BossAction
{
    /// <summary>
    /// Starting at or inside this distance ends the action immediately, without adding any
    /// component.
    /// </summary>
    public float TargetDistance = 8.0F;
    public float MinimumHearableMovementDistance = 30.0F;

    /// <summary>
    /// Footsteps closer together than this many real seconds are dropped.
    /// </summary>
    private float MinimumTimeToNextMovementStep = 0.35F;

    private Animator animator;
    private Coroutine movementCoroutine;
    private TargetChaseHandler targetChaseHandler;
    private GameObject _parent;
    /// <summary>
    /// Holds the real time of the last footstep played.
    /// </summary>
    private float LastStepMovementTime;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // Stored for AnimationEvent, which gets no parent argument.
        this._parent = parent;
        float dist = Vector3.Distance(parent.transform.position, target.transform.position);

        //If the boss is too close, we should stop the action
        if (dist <= this.TargetDistance)
        {
            this.callActionEnded();
            return;
        }

        this.animator = parent.GetComponent<Animator>();
        this.targetChaseHandler = parent.AddComponent<TargetChaseHandler>();
        this.targetChaseHandler.speed = 2.0F;
        this.targetChaseHandler.maxDistance = 1.0F;
        this.targetChaseHandler.minDistance = -1F;
        this.targetChaseHandler.timeCompensationLimit = 0.5F;
        this.targetChaseHandler.maxTimeCompensation = 4.0F;
        this.targetChaseHandler.maxAngleDelta = 45.0F;
        this.targetChaseHandler.minMovementTime = 0.25F;
        this.targetChaseHandler.requireLineOfSight = false;
        this.targetChaseHandler.setTarget(target);

        this.movementCoroutine = LevelController.Instance.StartCoroutine(this.actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        //Start movement by mixing animation
        float timeUnit = 0.5F;
        float actionTime = 0F;
        float oldValue = this.animator.GetFloat("WalkFrontBack");

        
        while(actionTime<timeUnit)
        {
            actionTime += Time.deltaTime;
            // Clamp with actionTime as its own minimum only caps it at timeUnit.
            actionTime = Mathf.Clamp(actionTime, actionTime, timeUnit);
            // Linear blend from the starting value to 1; starting at 0, a quarter second in gives
            // 0.5.
            this.animator.SetFloat("WalkFrontBack", oldValue + (actionTime / (timeUnit))*(1-oldValue));
            // When the ramp completes, 1 is written exactly and the loop ends without waiting
            // another frame.
            if (Mathf.Abs(timeUnit - actionTime) < 0.0001F)
            {
                this.animator.SetFloat("WalkFrontBack", 1.0F);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        //Movement was initialized, now we must wait until reach the target minimal distance
        float dist;
        while (true)
        {
            // Polled each frame; the movement itself comes from the chase handler.
            dist = Vector3.Distance(parent.transform.position, target.transform.position);
            if (dist > (this.TargetDistance))
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                break;
            }
        }

        //Finalize movement by mixing animation
        timeUnit = 0.5F;
        actionTime = 0F;
        while (actionTime < timeUnit)
        {
            actionTime += Time.deltaTime;
            actionTime = Mathf.Clamp(actionTime, actionTime, timeUnit);
            // Ramps down from 1 regardless of the value reached earlier; for example, 0.1 seconds
            // in gives 0.8.
            this.animator.SetFloat("WalkFrontBack", 1 - (actionTime / (timeUnit)));
            if (Mathf.Abs(timeUnit - actionTime) < 0.0001F)
            {
                this.animator.SetFloat("WalkFrontBack", 0.0F);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        //Stop movement and call end of action
        Destroy(this.targetChaseHandler);
        // The chase component is destroyed before the end is reported.
        this.callActionEnded();
    }


    public override void AnimationEvent(string param)
    {
        if (_parent != null && param == "MovementSound")
        {
            // Distance to the player, not to the chase target, decides whether the step is heard.
            float dist = Vector3.Distance(_parent.transform.position, LevelController.Instance.player.transform.position);
            if (dist < MinimumHearableMovementDistance)
            {
                float time = Time.realtimeSinceStartup;
                if (time - LastStepMovementTime > MinimumTimeToNextMovementStep)
                {
                    SoundSpecs soundSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_ULTRA_BOSS_MOVEMENT);
                    // Volume is set on the source for the first configured clip before the sound
                    // is played.
                    AudioSource audioSource = soundSpecs.getSource(soundSpecs.sources[0].clip);
                    // With 30 as the limit, a player 27 units away hears 0.1 + 0.1 = 0.2; anything
                    // within 3 units hits the cap of 1.
                    audioSource.volume = Mathf.Min(0.1F + (MinimumHearableMovementDistance - dist) / MinimumHearableMovementDistance, 1F);
                    AudioManager.Instance.playSound(soundSpecs,false);
                    LastStepMovementTime = time;
                }
            }   
        }
    }

    public override void StopAction()
    {
        if (this.movementCoroutine != null)
        {
            // Removing the chase component stops the movement that the halted coroutine would
            // otherwise have ended.
            Destroy(this.targetChaseHandler);
            LevelController.Instance.StopCoroutine(this.movementCoroutine);
        }
    }



}
