using UnityEngine;
using UnityEngine.UI;

public class LocalizeMultiple : MonoBehaviour {

    public bool HasBeenLocalized { get; private set; }

    protected virtual void Awake() {

        Text label = GetComponent<Text>();
        if (label) {
            // Only keys inside braces are replaced; any other text stays as written.
            label.text = Localizer.LocalizeBracketsText(label.text);
            HasBeenLocalized = true; // Set it once we are finished with replacement
        }
    }
}
