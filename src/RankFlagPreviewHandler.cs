/*
 * Fills a rank preview for one rank level, compared against the player's current level. The level
 * right after the current one shows progress toward it. Lower levels show a full bar with a max
 * label. Higher levels hide the bar and show the extra description. The status text, icon and
 * localized title are also set.
 */
using UnityEngine.UI;
using UnityEngine;

public class RankFlagPreviewHandler : MonoBehaviour
{
	public Text rankPointsAmountText;
	public Image rankPointsFillBar;
	public Text currentRankTitle;
	public Image currentRankIcon;
	public Text futherDescription;
	public Text rankStatus;
	public GameObject rankBar;

	public void SetRankPreview(GameData.PlayerRankConfig rank, int rankLevel)
	{
		futherDescription.gameObject.SetActive(rankLevel > (GameData.Instance.getPlayerRankLevel() + 1));
		if (rankLevel == GameData.Instance.getPlayerRankLevel() + 1)
		{
			// Example: if getRankPointsToLevel returns 1200 and the player holds 300 points, the
			// bar fills to 0.25 and reads "300/1200".
			float playerRankPoints = (float)GameData.Instance.getRankPointsToLevel(rankLevel);
			float currentPoints = (float)GameData.Instance.getPlayerRankPoints();

			rankPointsFillBar.fillAmount = currentPoints / playerRankPoints;
			rankPointsAmountText.text = string.Format("{0}/{1}", currentPoints, playerRankPoints);
		}
		else if (rankLevel < GameData.Instance.getPlayerRankLevel() + 1)
		{
			rankPointsFillBar.fillAmount = 1;
			rankPointsAmountText.text = Localizer.text("VALUE_MAX");
		}

		rankBar.gameObject.SetActive(rankLevel <= (GameData.Instance.getPlayerRankLevel()+1));
		setRankStatus(rankLevel);

		currentRankIcon.sprite = Resources.Load(rank.rankIconPath, typeof(Sprite)) as Sprite;
		currentRankTitle.text = Localizer.text(rank.rankName);
	}

	private void setRankStatus(int rankLevel)
	{
		// This compares with the current level itself, not current + 1, so the next level is
		// labelled as a further rank.
		if (rankLevel > GameData.Instance.getPlayerRankLevel())
		{
			rankStatus.text = Localizer.text("FURTHER_RANK");
		}
		else if (rankLevel == GameData.Instance.getPlayerRankLevel())
		{
			rankStatus.text = Localizer.text("CURRENT_RANK");
		}
		else if (rankLevel < GameData.Instance.getPlayerRankLevel())
		{
			rankStatus.text = Localizer.text("PREVIOUS_RANK");
		}
	}
}
