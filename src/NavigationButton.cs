/*
 * Fades a navigation button's colored icon in or out with an iTween value tween, and adds a
 * squash-and-overshoot scale bounce when it turns on. Colorize starts the tween from the icon's
 * current alpha. iTween calls UpdateColorAnimation by name on each step, and that callback writes
 * the alpha and disables the Image at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationButton : MonoBehaviour
{
    public Image ColoredIconImage;

    public void Colorize(bool state)
    {
        // Buttons without a colored icon skip both the fade and the jump.
        if(ColoredIconImage == null)
        {
            return;
        }

        // Create color tween
        float startAlpha = ColoredIconImage.color.a;
        float targetAlpha = 0.0f;
        float animationTime = 0.35f;

        // Turning on fades to full alpha in 0.2s, while turning off fades to 0 over 0.35s.
        if(state == true)
        {
            targetAlpha = 1.0f;
            animationTime = 0.2f;

            MakeItJump();
        }

        // Stopping any running value tween first keeps an earlier fade from competing with this
        // one. Starting from the current alpha lets a reversed fade continue smoothly, for example
        // from 0.6 back down to 0.
        iTween.Stop(gameObject, "value");

        // The onupdate entry names a method on this GameObject, so renaming UpdateColorAnimation
        // breaks the callback.
        iTween.ValueTo(gameObject, iTween.Hash("from", startAlpha, "to", targetAlpha, "time", animationTime, "onupdate", "UpdateColorAnimation"));
    }

    // Animation "make it jump" effect
    private void MakeItJump()
    {
        // Snaps to 0.85 scale and grows to 1.1 in 0.15s. The second tween, delayed by 0.15s, then
        // settles at 1.0 over 0.2s.
        gameObject.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);

        iTween.Stop(gameObject, "scale");
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1.1f, 1.1f, 1.1f), "time", 0.15f, "easetype", iTween.EaseType.easeInCubic));
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1.0f, 1.0f, 1.0f), "time", 0.2f, "delay", 0.15f, "easetype", iTween.EaseType.easeOutCubic));
    }

    private void UpdateColorAnimation(float value)
    {
        // At zero alpha the Image is disabled rather than drawn transparent. Its color keeps the
        // last positive alpha until the next step with a value above zero.
        bool enableObject = (value > 0.0f);

        if(enableObject == true)
        {
            Color tempColor = ColoredIconImage.color;
            tempColor.a = value;

            ColoredIconImage.color = tempColor;
        }

        ColoredIconImage.enabled = enableObject;
    }
}
