using UnityEngine;
using UnityEngine.UI;

public class UnityDataPrivacyText : MonoBehaviour
{
	public string textID;
	//Script for sowing privacy policy text and attribution for Unity

	void OnEnable () {

		Text label = GetComponent<Text>();
		// Runs on every enable, so the label follows the current localisation each time it is
		// shown.
		label.text = Localizer.text(textID) + ": UNITY";
	}
}
