/*
 * Shows the player's stars against the stars needed for the next chapter unlockable with stars, as
 * text and a fill bar. Enabling marks the counter dirty so the next Update redraws it at once.
 * updateStarCounter with a duration and delay instead tweens from the last shown count to the
 * current one through iTween, which calls updateFillBar on each step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StarCounterHandler : MonoBehaviour
{
	public UnityEngine.UI.Text proceedToPlanetText;
	public UnityEngine.UI.Text starCounterText;
	public UnityEngine.UI.Image fillBar;
	public GameObject ParentObject;
	public Action OnUpdateStarCounter;

	private int _starCount;
	private int _starsNeeded = 50;
	private bool _needUpdate = true;


	// Use this for initialization
	public void OnEnable ()
	{
		_needUpdate = true;
	}

	public void Update()
	{
		if(_needUpdate)
			updateStarCounter();
	}
    
	private void setStarCounter(float value)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();

		int nextChapter = campaign.GetNextChapterToUnlockWithStars();
		int AmountOfStarsToUnlock = campaign.GetAmountOfStarsToUnlockChapter(nextChapter);
		proceedToPlanetText.text = Localizer.text("STARS_REQUIRED_TO_UNLOCK_CHAPTER").Replace("{0}", nextChapter.ToString());

		// The tweened value is truncated for the label, so 29.7 shows as 29.
		starCounterText.text = ((int)value)  + " / " + AmountOfStarsToUnlock;
		// Example: 30 stars against 60 required gives a fill of 0.5.
		fillBar.fillAmount = value / AmountOfStarsToUnlock;
		
		_needUpdate = false;
	}

	private void updateFillBar(float value)
	{
		setStarCounter(value);
	}

	public void updateStarCounter(float fillDuration, float fillDelay)
	{
		int playerStars = GameData.Instance.getStarsCount();
		iTween.ValueTo( this.gameObject,iTween.Hash("from", _starCount, "to", playerStars,"time",fillDuration,"delay",fillDelay,"easeType", iTween.EaseType.easeInOutSine,"onupdate", "updateFillBar"));
		// The target is stored at once, so the next tween starts from it even if this one is still
		// running.
		_starCount = playerStars;
		_needUpdate = false;
	}

	public void updateStarCounter()
	{
		_starCount = GameData.Instance.getStarsCount();
		setStarCounter(_starCount);
	}
}
