using UnityEngine;
using UnityEngine.UI;

public class LocalizeThis : MonoBehaviour {

    [HideInInspector]
    public string StringId;

    public bool HasBeenLocalized { get; private set; }

    protected virtual void Awake() {

        Text text = GetComponent<Text>();
        if (text) {
            // The Text content at load time is the key, and it is kept in StringId.
            StringId = text.text;
            text.text = Localizer.Instance.getLocalizedText(text.text);
            // A literal backslash-N in the translation becomes a real line break.
            text.text = text.text.Replace("\\N", "\n");
            HasBeenLocalized = true; // Set it once we are finished with replacement
        }
    }
}
