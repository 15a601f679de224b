/*
 * Judges the state at the moment the boss dies, using one of three tests chosen in the asset:
 * player health below value, player health at or above value, or the boss's gear damage having
 * risen past the total recorded by the last update. update refreshes that gear snapshot until the
 * boss dies and drives the fill bar. bossDefeated runs checkCondition once and fires exactly one
 * of onSuccess or onFailure.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/FinalDamageStarCondition")]
public class FinalDamageStarCondition : StarConditionScript
{
	public enum FinalDamageConditionType
	{
		HAVING_LESS_THAN_X_HP,
		HAVING_MORE_THAN_X_HP,
		FINAL_DAMAGE_WITH_GEAR
	}

	public FinalDamageConditionType finalDamageCondition;

	/// <summary>
	/// Player health fraction from 0 to 1 for the two health types. It is also the number shown in
	/// the description.
	/// </summary>
	public float value = 0.5f;
	HealthHandler _healthHandler;
	HealthHandler _bossHealthHandler;

	bool _bossDefeated;

	float _totalGearDamage;

	float _checkConditionStartTime;

	public override void init(Image starIcon, Image progressFill, Text desciption)
	{
		base.init(starIcon, progressFill, desciption);
		_healthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
		_bossDefeated = false;
		// Starts a 2-second grace window during which the two health checks ignore the actual
		// health.
		_checkConditionStartTime = Time.time + 2f;
	}

	bool checkCondition()
	{
		switch (finalDamageCondition)
		{
			case FinalDamageConditionType.HAVING_LESS_THAN_X_HP:
				{
					if (_healthHandler.getHealthPercentage() < value &&  Time.time >= _checkConditionStartTime)
					{
						return true;
					}
				}
				break;
			case FinalDamageConditionType.HAVING_MORE_THAN_X_HP:
				{
					// During the grace window this check passes whatever the health, while the
					// less-than check above fails.
					if (_healthHandler.getHealthPercentage() >= value || Time.time < _checkConditionStartTime)
					{
						return true;
					}
				}
				break;
			case FinalDamageConditionType.FINAL_DAMAGE_WITH_GEAR:
				{
					// _totalGearDamage holds the gear total from the most recent update before the
					// death. A higher current total means gear damage landed after that frame,
					// which includes the killing blow.
					if (_bossHealthHandler && _bossHealthHandler.getTotalDamageFromGear() > _totalGearDamage)
					{
						return true;
					}
				}
				break;
		}

		return false;
	}

	public override float getProgress()
	{
		if (_bossDefeated)
		{
            // After the boss dies, the bar shows the final verdict instead of a live value.
            return (!_success ? 0 : 1);
		}

		if (finalDamageCondition == FinalDamageConditionType.HAVING_MORE_THAN_X_HP)
		{
			// Example: value 0.5 and health 0.8 give 0.3 / 0.5 = 0.6. Health below 0.5 is clamped
			// to 0.
			return Mathf.Max((_healthHandler.getHealthPercentage() - value) / (1 - value), 0);
		}
		return checkCondition() ? 1 : 0;
	}

	public override string getDescription()
	{
		string desc = string.Empty;

		switch (finalDamageCondition)
		{
			case FinalDamageConditionType.HAVING_LESS_THAN_X_HP:
				{
					desc = Localizer.text("STAR_CONDITION_FINAL_DAMAGE_HAVING_LESS_HP");
				}
				break;
			case FinalDamageConditionType.HAVING_MORE_THAN_X_HP:
				{
					desc = Localizer.text("STAR_CONDITION_FINAL_DAMAGE_HAVING_MORE_HP");
				}
				break;
			case FinalDamageConditionType.FINAL_DAMAGE_WITH_GEAR:
				{
					desc = Localizer.text("STAR_CONDITION_FINAL_DAMAGE_WITH_GEAR");
				}
				break;
		}

		// Multiplying by 100.1 nudges the product up, so truncating to an int does not drop a
		// percent when the float lands just under a whole number.
		desc = desc.Replace("{0}", ((int)(value * 100.1f)).ToString());
		return desc;
	}

	void bossDefeated()
	{
		if (!_successEvaluated)
		{
			_bossDefeated = true;
			_success = checkCondition();
			// Failure is the exact complement of success here, so exactly one of the two callbacks
			// runs.
			_failure = !_success;

			if (_success)
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			else if (_failure && onFailure != null)
			{
				onFailure();
			}

			_successEvaluated = true;
		}
	}

	public override void update()
	{
		if (_bossHealthHandler == null)
		{
			BossEnemyHandler bossEnemy = FindObjectOfType<BossEnemyHandler>();
			GameObject boss = bossEnemy ? bossEnemy.gameObject : null;
			if (boss)
			{
				_bossHealthHandler = boss.GetComponent<HealthHandler>();
				_bossHealthHandler.addOnDeathCallback(new SimpleCallback(bossDefeated));
			}
		}

		// The snapshot stops updating once the boss is defeated, which freezes the value that
		// checkCondition compares against.
		if (!_bossDefeated && _bossHealthHandler)
		{
			_totalGearDamage = _bossHealthHandler.getTotalDamageFromGear();
		}

		progressFillImage.fillAmount = getProgress();
	}

	public override void setStarConditionValue(string newValue)
	{
		value = 0;
		float.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}
}
