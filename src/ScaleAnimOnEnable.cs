/*
 * Each time the object is enabled, it resets to normal scale and then eases back to it from 1.5
 * times size over 0.3 s. The tween ignores time scale, so it also plays while the game is paused.
 */
using UnityEngine;

public class ScaleAnimOnEnable : MonoBehaviour
{
    protected virtual void OnEnable()
    {
        // The scale is reset before ScaleFrom so that a disable mid-tween cannot leave a wrong
        // size as the target.
        transform.localScale = Vector3.one;
        // Only scale tweens are stopped; other tweens on the object keep running.
        iTween.Stop(gameObject, "scale");
        iTween.ScaleFrom(gameObject, iTween.Hash("easeType",     iTween.EaseType.easeOutBack,
                                                     "scale",    new Vector3(1.5f, 1.5f, 1.5f),
                                                     "time",     0.3f,
                                                     "islocal",  true,
                                                     "movetopath",    false,
                                                     "ignoretimescale",     true,
                                                     "delay",    0.02f));
    }
}
