/*
 * On Awake, keeps a Text's original content as StringId, swaps in the localized string and turns
 * literal \N sequences into line breaks.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeThis : MonoBehaviour {

    [HideInInspector]
    public string StringId;

    public bool HasBeenLocalized { get; private set; }

    protected virtual void Awake() {

        Text label = GetComponent<Text>();
        if (label) {
            StringId = label.text;
            label.text = Localizer.Instance.getLocalizedText(label.text);
            label.text = label.text.Replace("\\N", "\n");
            HasBeenLocalized = true; // Set it once we are finished with replacement
        }
    }
}
