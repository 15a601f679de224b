/*
 * Sets the text of one reward entry's label on request.
 */
using UnityEngine;

public class UltraBossRewardsPanelReward : MonoBehaviour
{
	public UnityEngine.UI.Text RewardText;

	public void SetRewardText(string TextToSet)
	{
		RewardText.text = TextToSet;
	}
}
