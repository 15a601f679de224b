/*
 * Sets the level, the localized next-level label and the XP progress fill once in Start from
 * GameData; later changes are not redrawn here.
 */
using UnityEngine;
using UnityEngine.UI;

public class XpBarUpdater : MonoBehaviour {
	public Text levelNumber;
	public Text nextLevelText;
	public Image progressImage;

	// Use this for initialization
	void Start () {
		levelNumber.text = "" + GameData.Instance.getPlayerLevel();
		if (nextLevelText)
			nextLevelText.text = Localizer.Instance.getLocalizedText("LEVEL_PREFIX") + " " + (GameData.Instance.getPlayerLevel() + 1);

		progressImage.fillAmount = GameData.Instance.getPlayerLevelProgress();
	}

}
