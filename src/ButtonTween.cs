/*
 * Plays a press animation on tweenTarget with iTween. The target shrinks to three quarters of its
 * local scale over tweenTime, then, after that many real-time seconds, scales back from that size
 * to full size.
 */
using System.Collections;
using UnityEngine;

public class ButtonTween : MonoBehaviour {

    public GameObject tweenTarget;

    private Hashtable _tweenArgs;

    public float tweenTime = 0.15f;

    [Tooltip("How long we play the tween until button action is taken")]
    [Range(0, 1f)]
    public float tweenWait = 0.5f;

    // Use this for initialization
    void Start () {
        // tweenTime is copied into these arguments once, so later changes to it alter only the
        // wait in handleTween, not the tween length.
        _tweenArgs = new Hashtable
        {
            { "easeType", iTween.EaseType.easeOutSine },
            { "scale", Vector3.one * 0.75f },
            { "time", tweenTime },
            { "islocal", true },
            { "movetopath", false }
        };
    }
    
    void Update() {

        }

    private void OnDisable() {
        // Stops any running tween and resets the scale, so a button disabled mid-press is not left
        // shrunk.
        iTween.Stop(tweenTarget);
        tweenTarget.transform.localScale = Vector3.one;
    }

    public void tweenButton()
    {
        StartCoroutine(handleTween());
    }

    IEnumerator handleTween()
    {
        tweenTarget.transform.localScale = Vector3.one;
        iTween.ScaleTo(tweenTarget, _tweenArgs);

        yield return new WaitForSecondsRealtime(tweenTime);

        tweenTarget.transform.localScale = Vector3.one;
        iTween.ScaleFrom(tweenTarget, _tweenArgs);
    }

}
