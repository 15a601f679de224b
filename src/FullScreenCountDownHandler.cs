/*
 * Shows one countdown label with a two-phase scale and alpha animation. AnimateCounter writes the
 * text, then starts iTween value tweens that go from the start values to the standard values and
 * then, after a delay, to the end values. Each tweened number is passed to ScaleUpdate or
 * AlphaUpdate, which apply it to the CanvasGroup's transform and alpha. The setters only change
 * fields, so they take effect on the next AnimateCounter call.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This class' purpose is to show full screen count down numbers before the start of a level.
/// </summary>

public class FullScreenCountDownHandler : MonoBehaviour
{
    public CanvasGroup CanvasGroupForAlphaAndScaleChange;
    public Text TextElement;
    public Text TextElementOutline;
    public float StartScale = 2.0f;
    public float StandardScale = 1.0f;
    public float EndScale = 1.0f;
    public float StartAlpha = 1.0f;
    public float StandardAlpha = 1.0f;
    public float EndAlpha = 0.0f;

    public float StartToStandardTime = 0.5f;
    public float StandardToEndTime = 0.5f;
    public iTween.EaseType StartToStandardScaleEaseType;
    public iTween.EaseType StandardToEndScaleEaseType;
    

    /// <summary>
    /// Will animate the little count down around the handler's lifetime.
    /// </summary>
    /// <param name="TextToShow"></param>
    public void AnimateCounter(string TextToShow)
    {
        // Stops every tween still running on this object, so a quick second call does not leave
        // old tweens writing scale or alpha alongside the new ones.
        iTween.Stop(gameObject);

        TextElement.text = TextToShow;
        TextElementOutline.text = TextToShow;

        // A phase whose time is zero or less is skipped, and scale and alpha keep whatever values
        // they had.
        if (StartToStandardTime > 0)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", StartScale, "to", StandardScale, "time", StartToStandardTime, "easetype", StartToStandardScaleEaseType, "onupdatetarget", gameObject, "onupdate", "ScaleUpdate"));
            iTween.ValueTo(gameObject, iTween.Hash("from", StartAlpha, "to", StandardAlpha, "time", StartToStandardTime, "onupdatetarget", gameObject, "onupdate", "AlphaUpdate"));
        }

        if (StandardToEndTime > 0)
        {
            // The delay equals the first phase's length, so this phase starts when that one ends.
            // With the defaults, scale goes from 2 to 1 over 0.5 s, and alpha holds at 1 and then
            // fades to 0 by 1.0 s.
            iTween.ValueTo(gameObject, iTween.Hash("from", StandardScale, "to", EndScale, "time", StandardToEndTime, "delay", StartToStandardTime, "easetype", StandardToEndScaleEaseType, "onupdatetarget", gameObject, "onupdate", "ScaleUpdate"));
            iTween.ValueTo(gameObject, iTween.Hash("from", StandardAlpha, "to", EndAlpha, "time", StandardToEndTime, "delay", StartToStandardTime, "onupdatetarget", gameObject, "onupdate", "AlphaUpdate"));
        }
    }

    void ScaleUpdate(float Value)
    {
        // Scales all three axes equally.
        CanvasGroupForAlphaAndScaleChange.gameObject.transform.localScale = new Vector3(Value, Value, Value);
    }

    void AlphaUpdate(float Value)
    {
        CanvasGroupForAlphaAndScaleChange.alpha = Value;
    }

    public void SetStartScale(float NewScaleToSet) { StartScale = NewScaleToSet; }
    public void SetStandardScale(float NewStandardScale) { StandardScale = NewStandardScale; }
    public void SetEndScale(float NewEndScale) { EndScale = NewEndScale; }

    public void SetStartAlpha(float NewStartAlpha) { StartAlpha = NewStartAlpha; }
    public void SetStandardAlpha(float NewStandardAlpha) { StandardAlpha = NewStandardAlpha; }
    public void SetEndAlpha(float NewEndAlpha) { EndAlpha = NewEndAlpha; }

    /// <summary>
    /// Only the main text is recolored, and the outline text keeps its color.
    /// </summary>
    public void SetTextColor(Color NewTextColor) { TextElement.color = NewTextColor; }

    public void SetStartToStandardTime(float NewStartToStandardTime) { StartToStandardTime = NewStartToStandardTime; }
    public void SetStandardToEndTime(float NewStandardToEndTime) { StandardToEndTime = NewStandardToEndTime; }

    public void SetStartToStandardScaleEaseType(iTween.EaseType NewStartToStandardScaleEaseType) { StartToStandardScaleEaseType = NewStartToStandardScaleEaseType; }
    public void SetStandardToEndScaleEaseType(iTween.EaseType NewStandardToEndScaleEaseType) { StandardToEndScaleEaseType = NewStandardToEndScaleEaseType; }
}
