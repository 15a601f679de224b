/*
 * Greys out a button by disabling its Button, lowering the CanvasGroup alpha and tinting the
 * listed images. Enabling restores the colours captured in Awake, and GetState reports whether the
 * Button component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableableButton : MonoBehaviour {
    public Image[] Images;

    private CanvasGroup canvasGroup;

    private Color[] originalImagesColors;

    private Button button;

    // Use this for initialization
    protected virtual void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
        button = GetComponent<Button>();

        // Colours are read only once here, so enabling always restores these values even if the
        // images were recoloured later.
        originalImagesColors = new Color[Images.Length];
        for (int i = 0; i < Images.Length; i++) {
            originalImagesColors[i] = Images[i].color;
        }
    }

    public bool GetState() {
        return button.enabled;
    }

    public void SetState(bool enabled) {
        if (enabled) {
            enableButton();
        }
        else {
            disableButton();
        }
    }

    private void enableButton() {
        canvasGroup.alpha = 1;
        button.enabled = true;

        for (int i = 0; i < Images.Length; i++) {
            Images[i].color = originalImagesColors[i];
        }
    }

    private void disableButton() {
        canvasGroup.alpha = 0.6f;
        button.enabled = false;
        for (int i = 0; i < Images.Length; i++) {
            Images[i].color = new Color(0.3f, 0.3f, 0.3f, 0.6f);
        }
    }
}
