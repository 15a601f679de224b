using UnityEngine;
using UnityEngine.UI;

public class LocalizeMultiple : MonoBehaviour {

    public bool HasBeenLocalized { get; private set; }

    protected virtual void Awake() {

        Text text = GetComponent<Text>();
        if (text) {
            // Only keys inside braces are replaced; any other text stays as written.
            text.text = Localizer.LocalizeBracketsText(text.text);
            HasBeenLocalized = true; // Set it once we are finished with replacement
        }
    }
}
