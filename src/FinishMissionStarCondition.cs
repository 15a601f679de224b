/*
 * Awards the star when the player beacon starts leaving and the star has not failed. When
 * maximumTime is positive, it also counts down mission time, drains the fill bar, and fails once
 * the limit is reached.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/FinishMission")]
public class FinishMissionStarCondition : StarConditionScript
{
	public int maximumTime;

	private MissionTimerHandler _timerHandler;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init (starIcon, progressFill, description);
		_timerHandler = FindObjectOfType<MissionTimerHandler> ();
		// init zeroes maximumTime, so a value from setStarConditionValue only takes effect if that
		// call comes after init.
		maximumTime = 0;
	}

	public override float getProgress()
	{
		return !_failure ? 1 : 0;
	}

	public override string getDescription()
	{
		if (maximumTime > 0)
			return string.Format (Localizer.text ("SC_FINISH_MISSION_TIME"), Utils.timeInSecondsToMS (maximumTime));
		else
			return Localizer.text ("SC_FINISH_MISSION");
	}

	public override void update()
	{
		if (maximumTime > 0)
		{
			// Time countdown
			float timeLeft = Mathf.Max (maximumTime - _timerHandler.getTimeElapsed (), 0);
			// Example: a limit of 300 with 120 seconds elapsed leaves 180, giving a fill of 0.6.
			progressFillImage.fillAmount = timeLeft / maximumTime;
			
			if (timeLeft <= 0 && !_failure)
			{
				_failure = true;

				if (onFailure != null)
					onFailure ();
			}
		}

		if (!_failure && LevelController.Instance.playerBeacon.isLeaving() && !_success)
		{
			_success = true;
			if (onSuccess != null)
				onSuccess ();
		}
	}

	public override void setStarConditionValue(string newValue){
		maximumTime = 0;
		// int.TryParse uses the current culture and yields 0 on failure, which turns the timer
		// off.
		int.TryParse (newValue, out maximumTime);
	}

	public override bool hasTimer(){
		return maximumTime > 0;
	}
}
