/*
 * Counts claimable trophies in the configured tiers and shows the count on a notification badge
 * that is hidden at zero and capped at "9+". It recounts on Start, on enable and whenever a trophy
 * is completed or claimed. When an amount label exists, it also shows finished over total trophies
 * in those tiers.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class TrophiesNotificationHandler : MonoBehaviour {
	public UnityEngine.UI.Text TrophiesCountText;
	public GameObject NotificationObject;
	public UnityEngine.UI.Text TrophiesAmountText;
	public List<TrophyTier> TargetTiers;

	public void Start () 
	{
		UpdateNotificationStatus();
	}

	public void OnEnable () 
	{
		UpdateNotificationStatus();

		TrophiesManager.TrophyCompleted += onTrophyCompleted;
		TrophiesManager.TrophyClaimed += onTrophyClaimed;
	}

	protected virtual void OnDisable()
	{
		TrophiesManager.TrophyCompleted -= onTrophyCompleted;
		TrophiesManager.TrophyClaimed -= onTrophyClaimed;
	}

	void onTrophyCompleted(Trophy trophy)
	{
		UpdateNotificationStatus();
	}

	void onTrophyClaimed(Trophy trophy)
	{
		UpdateNotificationStatus();
	}

	public void UpdateNotificationStatus()
	{
		List<Trophy> allTrophies = GameData.Instance.getTrophies().TrophiesDictionary.Values.ToList();

		if (TrophiesAmountText != null)
		{
			// Legacy trophies count toward the total only once their progress is complete; others
			// always count.
			var TotalTrophies = allTrophies.Count(x => TargetTiers.Contains(x.Tier) && (!x.Legacy || (x.Legacy && x.IsProgressCompleted())));
			var TotalTrophiesCompleted = allTrophies.Count(x => TargetTiers.Contains(x.Tier) && x.IsFinished());
			TrophiesAmountText.text = string.Format("{0}/{1}", TotalTrophiesCompleted, TotalTrophies);
		}
		
		int CountToShow = 0;
		var tmp = new Trophy[allTrophies.Count];
		allTrophies.CopyTo(tmp);

		for (int i = 0; i < allTrophies.Count; i++)
		{
			Trophy currentTrophy = tmp[i];
			if(currentTrophy.IsReadyToClaim())
			{
				// Same legacy rule as the total: a claimable legacy trophy counts only if its
				// progress is complete.
				if (!currentTrophy.Legacy || (currentTrophy.Legacy && currentTrophy.IsProgressCompleted()))
				{
					if (TargetTiers.Contains(currentTrophy.Tier))
					{
						CountToShow++;
					}
				}
			}
		}

		// Example: 12 claimable trophies show "9+", 3 show "3".
		if (CountToShow > 9)
			TrophiesCountText.text = "9+";
		else
			TrophiesCountText.text = CountToShow.ToString();
		NotificationObject.SetActive(CountToShow != 0);
	}
}
