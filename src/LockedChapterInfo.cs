/*
 * Decides whether the locked-chapter panel is shown for a chapter, and with which message. It
 * compares the chapter with the campaign's next star-unlockable chapter, the player's current
 * chapter and the number of defined chapters. When none of the three cases applies, the whole
 * panel is hidden.
 */
using UnityEngine;
using UnityEngine.UI;


public class LockedChapterInfo : MonoBehaviour
{
	public Text LockedNeededStarsText;

	public GameObject LockedStarsParent;

	public Text LockedDescriptionText;

	public void SetChapter(int chapterNumber)
	{
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
        int nextChapterToUnlockWithStars = campaign.GetNextChapterToUnlockWithStars();
		int amountOfStarsToUnlockChapter = campaign.GetAmountOfStarsToUnlockChapter(chapterNumber);
		bool chapterStarsShouldBeCollected = chapterNumber >= nextChapterToUnlockWithStars;
		int playerCurrentMissionNumber = campaign.GetPlayerCurrentMissionNumber();
		int missionChapterNumber = campaign.GetMissionChapterNumber(playerCurrentMissionNumber);
		bool currentChapterFinished = chapterNumber > missionChapterNumber;
		bool mainLevelFinished = missionChapterNumber > campaign.GetDefinedChaptersAmount();
		bool chapterDefined = chapterNumber <= campaign.GetDefinedChaptersAmount();
		bool open = false;
		// The star counter is off by default, so the other branches never show a leftover count.
		LockedStarsParent.gameObject.SetActive(false);
		// Needs the chapter to be both the next star-unlock chapter and the one right after the
		// player's, e.g. player in chapter 3 and chapter 4 next to unlock.
		if (chapterNumber == nextChapterToUnlockWithStars && chapterStarsShouldBeCollected && chapterNumber == missionChapterNumber + 1)
		{
			LockedStarsParent.gameObject.SetActive(true);
			LockedNeededStarsText.text = GameData.Instance.getStarsCount() + "/" + amountOfStarsToUnlockChapter;
			LockedDescriptionText.text = Localizer.text("COLLECT_MORE_STARS_TO_UNLOCK_CHAPTER");
			open = true;
		}
		else if (currentChapterFinished && !mainLevelFinished && !chapterDefined)
		{
			LockedDescriptionText.text = Localizer.text("DEFEAT_XELDAR_TO_UNLOCK_ENDLESS_MODE");
			open = true;
		}
		else if (currentChapterFinished)
		{
			LockedDescriptionText.text = Localizer.text("FINISH_PREVIOUS_CHAPTER_TO_UNLOCK");
			open = true;
		}
		gameObject.SetActive(open);
	}
}
