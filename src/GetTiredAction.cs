/*
 * Puts a boss into a timed tired state with a dizzy effect over its head. StartAction creates the
 * effect once under the parent's Spine4 bone, keeps it for later runs, and starts a coroutine on
 * LevelController.Instance. That coroutine fires TiredOn and scales the effect in over 0.5 s. It
 * waits TimeSeconds, fires TiredOff, scales the effect out, hides it and ends the action.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(fileName = "NewBossAction",menuName = "Config/BossActions/GetTiredAction")]
public class GetTiredAction : BossAction
{
    /// <summary>
    /// Time between the TiredOn and TiredOff triggers, so the action lasts TimeSeconds plus 0.5 s,
    /// 4.5 s by default.
    /// </summary>
    public float TimeSeconds = 4.0f;

    private Coroutine tiredCoroutine;
    private Animator animator;

    private GameObject confusedBossEffect;


    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        animator = parent.GetComponent<Animator>();

        if (confusedBossEffect == null)
        {
            Transform headTransform = parent.transform.FindDeepChild("Spine4");
            confusedBossEffect = Instantiate(Resources.Load("Effects/Particles/ConfusedBossEffect"), headTransform) as GameObject;
        }

        tiredCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        animator.SetTrigger("TiredOn");
        confusedBossEffect.SetActive(true);
        // Starting from zero scale lets the tween grow the effect to a local scale of 0.1.
        confusedBossEffect.transform.localScale = Vector3.zero;
        iTween.ScaleTo(confusedBossEffect.gameObject, iTween.Hash("scale", new Vector3(0.1f, 0.1f, 0.1f), "time", 0.5f, "islocal", true));
        yield return new WaitForSeconds(TimeSeconds);
        animator.SetTrigger("TiredOff");
        iTween.ScaleTo(confusedBossEffect.gameObject, iTween.Hash("scale", new Vector3(0, 0, 0), "time", 0.5f, "islocal", true));
        // Waits for the 0.5 s shrink tween before hiding the effect.
        yield return new WaitForSeconds(0.5f);
        confusedBossEffect.SetActive(false);
        callActionEnded();
        yield break;
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {
        if (tiredCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(tiredCoroutine);
        }
    }
}
