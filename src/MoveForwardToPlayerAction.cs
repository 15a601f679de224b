/*
 * Moves the boss toward a target until it is within TargetDistance. It adds a TargetChaseHandler
 * to the parent and runs a coroutine on the level controller that ramps the "Moving" animator
 * value up, waits for arrival, then ramps it down. The coroutine then destroys the chase component
 * and reports the action ended; StopAction can cut this short. "MovementSound" animation events
 * play footsteps whose loudness depends on the player's distance.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/MoveForwardToPlayerAction")]
public class MoveForwardToPlayerAction : BossAction
{
    /// <summary>
    /// Arrival radius: starting inside it ends the action at once, and the coroutine stops chasing
    /// once the distance drops to it or below.
    /// </summary>
    public float TargetDistance = 8.0F;
    /// <summary>
    /// Beyond this distance from the player footsteps are silent; inside it, volume grows as the
    /// player gets closer.
    /// </summary>
    public float MinimumHearableMovementDistance = 30.0F;
    public float speed = 0.0F;

    /// <summary>
    /// Minimum real-time gap between footstep sounds, so events that come close together do not
    /// stack.
    /// </summary>
    private float MinimumTimeToNextMovementStep = 0.35F;

    private Animator animator;
    private Coroutine movementCoroutine;
    private TargetChaseHandler targetChaseHandler;
    private GameObject _parent;
    private float LastStepMovementTime;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        this._parent = parent;
        float dist = Vector3.Distance(parent.transform.position, target.transform.position);

        //If the boss is too close, we should stop the action
        if (dist <= this.TargetDistance)
        {
            this.callActionEnded();
            return;
        }

        this.animator = parent.GetComponent<Animator>();
        // A fresh chase component is added on each start and destroyed when the action ends or is
        // stopped.
        this.targetChaseHandler = parent.AddComponent<TargetChaseHandler>();
        this.targetChaseHandler.speed = this.speed;
        this.targetChaseHandler.maxDistance = 1.0F;
        this.targetChaseHandler.minDistance = -1F;
        this.targetChaseHandler.timeCompensationLimit = 0.5F;
        this.targetChaseHandler.maxTimeCompensation = 4.0F;
        this.targetChaseHandler.maxAngleDelta = 180.0F;
        this.targetChaseHandler.minMovementTime = 0.25F;
        this.targetChaseHandler.requireLineOfSight = false;
        this.targetChaseHandler.setTarget(target);

        this.movementCoroutine = LevelController.Instance.StartCoroutine(this.actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        //Start movement by mixing animation
        float timeUnit = 0.5F; //First time the transition must be slower
        float actionTime = 0F;
        float oldValue = this.animator.GetFloat("Moving");


        while (actionTime < timeUnit)
        {
            actionTime += Time.deltaTime;
            // Clamp with actionTime as its own minimum only caps it at timeUnit, so the last frame
            // lands exactly on the end value.
            actionTime = Mathf.Clamp(actionTime, actionTime, timeUnit);
            // Blends from the current value toward 1; with oldValue 0.4, halfway through gives 0.4
            // + 0.5 × 0.6 = 0.7.
            this.animator.SetFloat("Moving", oldValue + (actionTime / (timeUnit)) * (1 - oldValue));
            // On the final step the exact value is written and the loop exits without yielding, so
            // the next phase starts in the same frame.
            if (Mathf.Abs(timeUnit - actionTime) < 0.0001F)
            {
                this.animator.SetFloat("Moving", 1.0F);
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
            // Distance is rechecked once per frame while the chase handler moves the boss.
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
        timeUnit = 0.2F; //Here the transition must be sharper
        actionTime = 0F;
        while (actionTime < timeUnit)
        {
            actionTime += Time.deltaTime;
            actionTime = Mathf.Clamp(actionTime, actionTime, timeUnit);
            // A shorter 0.2 second ramp takes the value from 1 down to 0.
            this.animator.SetFloat("Moving", 1 - (actionTime / (timeUnit)));
            if (Mathf.Abs(timeUnit - actionTime) < 0.0001F)
            {
                this.animator.SetFloat("Moving", 0.0F);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        //Stop movement and call end of action
        Destroy(this.targetChaseHandler);
        this.callActionEnded();
    }


    public override void AnimationEvent(string param)
    {
        if (_parent != null && param == "MovementSound")
        {
            // Loudness depends on the player position, not on the action's target.
            float dist = Vector3.Distance(_parent.transform.position, LevelController.Instance.player.transform.position);
            if (dist < MinimumHearableMovementDistance)
            {
                // Real time is used so the footstep spacing is unaffected by time scale.
                float time = Time.realtimeSinceStartup;
                if (time - LastStepMovementTime > MinimumTimeToNextMovementStep)
                {
                    SoundSpecs soundSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_ULTRA_BOSS_MOVEMENT);
                    AudioSource audioSource = soundSpecs.getSource(soundSpecs.sources[0].clip);
                    // Example with the default 30: at 15 units the volume is 0.1 + 0.5 = 0.6; at 0
                    // units it would be 1.1, capped to 1.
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
            // The chase component is removed together with the coroutine so the boss stops moving.
            Destroy(this.targetChaseHandler);
            LevelController.Instance.StopCoroutine(this.movementCoroutine);
        }
    }



}
