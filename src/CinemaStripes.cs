/*
 * Slides two letterbox stripes in and out. Close and Open only set the target, and Update moves a
 * 0..1 progress value toward it at one unit per unscaled second, so it also runs while time scale
 * is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class CinemaStripes : MonoBehaviour {
    public RectTransform TopStripe;
    public RectTransform BottonStripe;

    private float animation;
    private bool animTarget;

    private void Update()
    {
        if (animTarget && animation < 1f)
        {
            animation += Time.unscaledDeltaTime;
        }
        else if (!animTarget && animation > 0f)
        {
            animation -= Time.unscaledDeltaTime;
        }

        animation = Mathf.Clamp01(animation);

        TopStripe.anchoredPosition = new Vector2(0, Utils.ScaleValue(animation, 0, 1f, 45f, -45f));
        BottonStripe.anchoredPosition = new Vector2(0, Utils.ScaleValue(animation, 0, 1f, -45f, 45f));
    }

    public void Close()
    {
        animTarget = true;
    }

    public void Open()
    {
        animTarget = false;
    }
}
