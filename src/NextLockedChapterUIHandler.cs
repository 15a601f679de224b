/*
 * Each time it is enabled, shows the next chapter unlockable with stars and the player's stars
 * against that chapter's requirement, e.g. "12/30".
 */
using UnityEngine;
using UnityEngine.UI;

public class NextLockedChapterUIHandler : MonoBehaviour
{
	public Text ChapterLockedText;
	public Text StarsAmountText;

	protected void OnEnable()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		int nextChapter = campaign.GetNextChapterToUnlockWithStars();
		ChapterLockedText.text = Localizer.text("CHAPTER") + " " + nextChapter;
		Debug.Log("jdoe-NextLockedChapterUIHandler-OnEnable==" + nextChapter);
		StarsAmountText.text = GameData.Instance.getStarsCount() + "/" + campaign.GetAmountOfStarsToUnlockChapter(nextChapter);
	}
}
