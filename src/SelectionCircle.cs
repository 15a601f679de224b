/*
 * Shows or hides a selection ring with scale and alpha tweens. isSelected makes repeated Select or
 * Deselect calls no-ops. The first Select with animateFirstTime false shows the ring instantly and
 * sets the flag, so later selections animate. Deselect fades the ring out and then deactivates its
 * object through the tween's completion callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionCircle : MonoBehaviour
{
    public bool animateFirstTime;

    Image circleImage;
    bool isSelected;
    Vector3 maxAnimScale = new Vector3(1.3f, 1.3f, 1.3f);
    float showAnimLength = 0.6f;
    float hideAnimLength = 0.4f;

    protected virtual void Awake()
    {
        circleImage = GetComponent<Image>();
    }

    public void Select()
    {
        if (!isSelected)
        {
            gameObject.SetActive(true);
            if (!animateFirstTime) //This is used in case of level start and restart -> we don't want this to animate
            {
                animateFirstTime = true;
            }
            else
            {
                // The ring grows back to 1.3 before shrinking to 1 over 0.6 s, while alpha rises
                // from its current value to 1.
                transform.localScale = maxAnimScale;

                iTween.Stop(gameObject);
                iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1f, 1f, 1f),
                                                        "time", showAnimLength,
                                                        "islocal", true,
                                                        "easetype", iTween.EaseType.easeOutCubic,
                                                        "delay", 0.02f));

                iTween.ValueTo(gameObject, iTween.Hash("from", circleImage.color.a,
                                                        "to", 1f,
                                                        "time", showAnimLength,
                                                        "easeType", iTween.EaseType.easeOutCubic,
                                                        "onupdate", "updateAlpha"));
            }
            isSelected = true;
        }
    }

    public void Deselect()
    {
        if (isSelected)
        {
            iTween.Stop(gameObject);
            // Mirroring the show animation, the ring grows to 1.3 and fades to 0 over 0.4 s.
            // iTween then calls disableObject by name.
            iTween.ScaleTo(gameObject, iTween.Hash("scale", maxAnimScale,
                                                    "time", hideAnimLength,
                                                    "islocal", true,
                                                    "easetype", iTween.EaseType.easeOutCubic,
                                                    "delay",0.02f));

            iTween.ValueTo(gameObject, iTween.Hash("from", circleImage.color.a,
                                                    "to", 0f,
                                                    "time", hideAnimLength,
                                                    "easeType", iTween.EaseType.easeOutCubic,
                                                    "onupdate", "updateAlpha",
                                                    "oncomplete", "disableObject"));
            isSelected = false;
        }
    }

    /// <summary>
    /// The colour is forced to white, so any tint set on the Image is replaced.
    /// </summary>
    protected virtual void updateAlpha(float a)
    {
        circleImage.color = new Color(1f, 1f, 1f, a);
    }

    protected virtual void disableObject()
    {
        gameObject.SetActive(false);
    }
}
