/*
 * Runs a boss's poison breath attack. StartAction takes the parent's Animator, and optionally
 * plays its AudioSource loop. It then starts two coroutines on LevelController.Instance: one keeps
 * turning the parent toward the target, and the other scripts the attack. The attack raises the
 * Attack1 flag and spawns a swaying venom particle system on the parent. It applies cone damage in
 * ten ticks, waits, and ends through Finish, the cleanup that StopAction also uses. Initialize
 * must run before StartAction, because it loads the venom prefab that the attack instantiates.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction",menuName = "Config/BossActions/FrogPoisonAttack")]
public class FrogPoisonAttackAction : BossAction
{
    /// <summary>
    /// When true, StartAction plays the parent's AudioSource if one exists, and Finish stops it
    /// again.
    /// </summary>
    public bool UseSpecialAttackSoundLoopSourceIfPresent;
    /// <summary>
    /// These three values are passed unchanged to FrogBehaviourHelper.applyBreathDamage on every
    /// damage tick.
    /// </summary>
    public float AttackConeAngle  = 30;
    public float AttackConeLength = 8;
    public float DamagePerSecond  = 20;

	public SoundIds AttackSound = SoundIds.SOUND_NONE;

    private AudioSource AttackSoundLoopSource;

    private Animator animator;
    private Coroutine frogPoisonCoroutine;
    private Coroutine rotationRoutine;

    private GameObject acidVenom;
    private ParticleSystem acidVenomSystem;

    public override void Initialize()
    {
        acidVenom = Resources.Load<GameObject>("Prefabs/Particles/AcidVenomParticles");
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        if (UseSpecialAttackSoundLoopSourceIfPresent)
        {
            AttackSoundLoopSource = parent.GetComponent<AudioSource>();
            if (AttackSoundLoopSource != null)
            {
                AttackSoundLoopSource.Play();
            }
        }
        animator = parent.GetComponent<Animator>();
        // Both handles are kept so Finish can stop these coroutines on the same LevelController
        // instance that started them.
        frogPoisonCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
        rotationRoutine = LevelController.Instance.StartCoroutine(rotationCoroutine(parent, target));

        if (AttackSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(AttackSound);
        }
    }

    /// <summary>
    /// Loops until Finish stops it, waiting for one helper rotation pass and then 0.1 s each time
    /// round.
    /// </summary>
    IEnumerator rotationCoroutine(GameObject parent, GameObject target)
    {
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        while (true)
        {
            yield return FrogBehaviourHelper.RotateTowardTargetRoutine(parent, target, 150, 0.92f);
            yield return wait;
        }
    }

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
	{
        animator.SetBool("Attack1", true);
        animator.speed = 0.8f;
        // Timeline: a 0.5 s wind-up, the venom spawn, another 0.5 s, ten 0.1 s damage ticks, then
        // 2 s before ending, about 4 s in all.
        yield return new WaitForSeconds(0.5f);

        acidVenomSystem = Object.Instantiate(acidVenom, parent.transform).GetComponent<ParticleSystem>();
        acidVenomSystem.transform.localPosition = Vector3.zero;
        // Parented to the frog and offset one unit up and one unit along its forward direction
        // from its origin.
        acidVenomSystem.transform.position += Vector3.up + parent.transform.forward;
        // Sways the venom stream up to 35 degrees around Y with a 0.8 s period.
        SineRotation sineRotation = acidVenomSystem.gameObject.AddComponent<SineRotation>();
        sineRotation.MaxRotationOffset = new Vector3(0, 35, 0);
        sineRotation.SinePeroid = 0.8f;


        yield return new WaitForSeconds(0.5f);

        float interval = 0.1f;
        WaitForSeconds waitInterval = new WaitForSeconds(interval);

        // Use granular intervals so character rotation is applied gradually.
		for (int i = 0; i < 10; i++)
		{
            // Ten ticks at a 0.1 s interval give one second of breath, with the tick length passed
            // in alongside DamagePerSecond.
            FrogBehaviourHelper.applyBreathDamage(parent, interval, acidVenomSystem, AttackConeAngle, AttackConeLength, DamagePerSecond);
			yield return waitInterval;
		}

		yield return new WaitForSeconds(2);

		Finish();
		callActionEnded();
		yield break;
	}

    public override void StopAction()
    {
        Finish();
    }

	/// <summary>
	/// Shared by the coroutine's natural end and StopAction. Coroutine handles are nulled so a
	/// repeat call skips them, but animator must already have been set by StartAction.
	/// </summary>
	void Finish()
	{
        if (rotationRoutine != null)
        {
            LevelController.Instance.StopCoroutine(rotationRoutine);
            rotationRoutine = null;
        }

        if (frogPoisonCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(frogPoisonCoroutine);
            frogPoisonCoroutine = null;
        }

        animator.SetBool("Attack1", false);
        // The venom system exists only from 0.5 s into the attack, so an earlier stop skips this.
        if(acidVenomSystem != null)    acidVenomSystem.Stop();
        if (UseSpecialAttackSoundLoopSourceIfPresent && AttackSoundLoopSource != null)
        {
            AttackSoundLoopSource.Stop();
        }
    }

    public override void AnimationEvent(string param)
    {

    }
}
