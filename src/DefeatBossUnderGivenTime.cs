/*
 * Awards the star if the boss dies before timeLimit seconds of mission time have passed. Progress
 * is the remaining fraction of the limit, read from MissionTimerHandler. update fails the star
 * when that fraction reaches 0, and bossDefeated locks in success if time remains.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/DefeatBossUnderGivenTime")]
public class DefeatBossUnderGivenTime : StarConditionScript
{
	public float timeLimit = 120f;
	private MissionTimerHandler _timerHandler;
	private GameObject _boss;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init(starIcon, progressFill, description);
		_timerHandler = FindObjectOfType<MissionTimerHandler>();
	}

	public override float getProgress()
	{
		// Example: a limit of 120 with 30 seconds elapsed gives 0.75, and anything at or past 120
		// is clamped to 0. Once _success is set, progress stays at 1 while the timer keeps
		// running.
		return _success ? 1 : Mathf.Max((timeLimit - _timerHandler.getTimeElapsed()) / timeLimit, 0);
	}

	public override string getDescription()
	{
		string desc = Localizer.text("STAR_CONDITION_BOSS_DEFEAT_TIME");
		desc = desc.Replace("{0}", timeLimit.ToString());
		return desc;
	}

	private void bossDefeated()
	{
		if (!_successEvaluated)
		{
			if (_failure)
			{
				// A star that has already timed out leaves bossDefeated without setting
				// _successEvaluated.
				return;
			}

			_success = getProgress() > 0;

			if (_success && onSuccess != null)
			{
				onSuccess();
			}

			_successEvaluated = true;
		}
	}

	public override void update()
	{
		if (_boss == null)
		{
			BossEnemyHandler bossEnemy = FindObjectOfType<BossEnemyHandler>();
			_boss = bossEnemy ? bossEnemy.gameObject : null;
			if (_boss)
			{
				_boss.GetComponent<HealthHandler>().addOnDeathCallback(new SimpleCallback(bossDefeated));
			}
		}

		progressFillImage.fillAmount = getProgress();

		// Progress is exactly 0 only after the clamp, meaning elapsed time has reached the limit.
		// The _failure check makes onFailure fire once.
		if (getProgress() == 0 && !_failure)
		{
			_failure = true;

			if (onFailure != null)
			{
				onFailure();
			}
		}
	}

	public override void setStarConditionValue(string newValue)
	{
		timeLimit = 0f;
		float.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out timeLimit);
	}

	/// <summary>
	/// Tells callers that this condition always shows a timer.
	/// </summary>
	public override bool hasTimer()
	{
		return true;
	}
}
