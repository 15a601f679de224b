/*
 * Animates one resource icon flying to a target in three iTween stages chained through onComplete
 * callbacks: it grows to ScaleStep1 while drifting a random distance, shrinks to ScaleStep2, then
 * moves to the target while scaling to ScaleStep3. On arrival it reports the transported amount
 * through OnTrasportCompleteAction, plays the coin sound, parks the object out of view and
 * destroys it two seconds later. If the object is disabled mid-flight, the amount is still
 * reported and the object is destroyed at once.
 */
using UnityEngine;
using System;
using System.Collections;

public class ResourceFlyToTargetInMenuHandler : MonoBehaviour
{
    public float AnimationStageTime = 0.5f;

    GameObject CurrencyFlyTarget = null;
    public Action<int> OnTrasportCompleteAction = null;

    public float ScaleStep1 = 3f;
    public float ScaleStep2 = 2f;
    public float ScaleStep3 = 1f;

    public int Id;
    int NumberOfTransportedResource = 0;
    bool IsAnimating = false;

    Vector3 TransportPositionOffset = Vector3.zero;

	public void SetCurrencyFlyTarget(GameObject Target)
    {
        CurrencyFlyTarget = Target;
    }

    public void SetNumberOfTransportedResource(int NumberToSet)
    {
        NumberOfTransportedResource = NumberToSet;
    }

    public void SetTransportPositionOffset(Vector3 NewTransportPositionOffset)
    {
        TransportPositionOffset = NewTransportPositionOffset;
    }

    public void Animate()
    {
        // Without a target nothing happens, since stage 3 moves to the target's position.
        if (CurrencyFlyTarget != null)
        {
            gameObject.SetActive(true);
            // Starting from zero scale makes stage 1 pop the icon up from nothing.
            gameObject.transform.localScale = Vector3.zero;
            IsAnimating = true;
            AnimationStage1();
        }
    }

    void AnimationStage1()
    {
        Hashtable stageParams = new Hashtable();
        stageParams.Add("easeType", iTween.EaseType.easeOutSine);
        stageParams.Add("scale", Vector3.one * ScaleStep1);
        stageParams.Add("time", AnimationStageTime);
        stageParams.Add("islocal", false);
        // iTween calls these handlers by name as strings, so renaming a handler breaks the chain.
        stageParams.Add("onComplete", "OnStage1Complete");
        iTween.ScaleTo(gameObject, stageParams);

        // Integer arguments give whole numbers from -4 to 3, because the upper bound is excluded.
        float randomOffsetX = UnityEngine.Random.Range(-4, 4);
        float randomOffsetY = UnityEngine.Random.Range(-4, 4);

        // Compares the quaternion's z component, not an angle; a positive value sends the drift
        // left, otherwise right.
        if (gameObject.transform.rotation.z > 0)
        {
            randomOffsetX = Mathf.Abs(randomOffsetX) * -1;
        }
        else
        {
            randomOffsetX = Mathf.Abs(randomOffsetX);
        }

        stageParams = new Hashtable();
        stageParams.Add("easeType", iTween.EaseType.easeOutSine);
        stageParams.Add("position", gameObject.transform.position + new Vector3(randomOffsetX, randomOffsetY, 0));
        stageParams.Add("time", AnimationStageTime);
        stageParams.Add("movetopath", false);
        stageParams.Add("isrect", false);
        iTween.MoveTo(gameObject, stageParams);
    }

    void OnStage1Complete()
    {
        AnimationStage2();
    }

    void AnimationStage2()
    {
        var stageParams = new Hashtable();
        stageParams.Add("easeType", iTween.EaseType.easeInSine);
        stageParams.Add("scale", Vector3.one * ScaleStep2);
        stageParams.Add("time", AnimationStageTime);
        stageParams.Add("islocal", false);
        stageParams.Add("onComplete", "OnStage2Complete");
        iTween.ScaleTo(gameObject, stageParams);
    }

    void OnStage2Complete()
    {
        AnimationStage3();
    }

    void AnimationStage3()
    {
        Hashtable stageParams = new Hashtable();
        stageParams.Add("easeType", iTween.EaseType.easeInSine);
        // The target position is taken when stage 3 starts.
        stageParams.Add("position", CurrencyFlyTarget.transform.position);
        stageParams.Add("time", AnimationStageTime);
        stageParams.Add("movetopath", false);
        stageParams.Add("isrect", false);
        stageParams.Add("delay", 0.01f);
        stageParams.Add("onComplete", "OnTransportComplete");
        stageParams.Add("onUpdate", "OnTransportUpdate");
        iTween.MoveTo(gameObject, stageParams);

        stageParams = new Hashtable();
        stageParams.Add("easeType", iTween.EaseType.linear);
        stageParams.Add("scale", Vector3.one * ScaleStep3);
        stageParams.Add("time", AnimationStageTime);
        stageParams.Add("islocal", false);
        iTween.ScaleTo(gameObject, stageParams);
    }

    void OnTransportComplete()
    {
        if (OnTrasportCompleteAction != null)
        {
            OnTrasportCompleteAction(NumberOfTransportedResource);
        }
        SoundSpecs coinSoundSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_COLLECT_COIN);
        coinSoundSpecs.Pitch = 2f + UnityEngine.Random.Range(-0.1f, 0.1f);
        AudioManager.Instance.playSound(coinSoundSpecs, false, 1f);
        // Parked far out of view instead of being destroyed at once; destruction follows two
        // seconds later.
        gameObject.transform.position = new Vector3(-1000, -1000, 0);
        // Cleared before the delayed Destroy, so the OnDisable that Destroy triggers does not
        // report the amount a second time.
        IsAnimating = false;
        Invoke("DestroySelf", 2);
    }

    public void OnDisable()
    {
        // Disabled mid-flight: the amount is still reported and the object is destroyed
        // immediately.
        if (IsAnimating)
        {
            if (OnTrasportCompleteAction != null)
            {
                OnTrasportCompleteAction(NumberOfTransportedResource);
            }
            Destroy(gameObject);
        }
    }

    void DestroySelf()
    {
        Destroy(gameObject);
    }
}
