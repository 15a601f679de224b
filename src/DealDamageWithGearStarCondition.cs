/*
 * Measures what share of the boss's max health was dealt by gear and compares it with
 * minimumGearDamage. update finds the boss lazily, caches its max health, and reports success as
 * soon as the ratio reaches the threshold. bossDefeated turns a threshold that was never reached
 * into a failure at the boss's death.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/DealDamageWithGearStarCondition")]
public class DealDamageWithGearStarCondition : StarConditionScript
{
	/// <summary>
	/// Fraction of the boss's max health; for example, 0.5 means half of it must come from gear.
	/// </summary>
	public float minimumGearDamage = 0.5f;

	private HealthHandler _bossHealthHandler;

	private float _bossMaxHealth;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init(starIcon, progressFill, description);
	}

	public override float getProgress()
	{
		if (_bossHealthHandler == null)
		{
			return 0;
		}

		float totalGearDamage = _bossHealthHandler.getTotalDamageFromGear() / _bossMaxHealth;
		// Example: max health 1000 and gear damage 300 give 0.3, and 0.3 / 0.5 gives 0.6. The
		// result is capped at 1.
		return Mathf.Min(totalGearDamage / minimumGearDamage, 1.0f);
	}

	public override string getDescription()
	{
		string desc = Localizer.text ("STAR_CONDITION_GEAR_DAMAGE");
		// Shows the threshold as a whole percentage, truncated, so 0.5 becomes 50.
		desc  = desc.Replace ("{0}", ((int)(minimumGearDamage * 100)).ToString ());
		return desc;
	}

	public override void update()
	{
		if (_bossHealthHandler == null)
		{
			BossEnemyHandler bossEnemy = FindObjectOfType<BossEnemyHandler> ();
			GameObject boss = bossEnemy ? bossEnemy.gameObject : null;
			if (boss)
			{
				_bossHealthHandler = boss.GetComponent<HealthHandler> ();
				_bossMaxHealth = _bossHealthHandler.getMaxHealth ();
				_bossHealthHandler.addOnDeathCallback (new SimpleCallback(bossDefeated));  
			}
		}

		progressFillImage.fillAmount = getProgress ();
		bool condition = getProgress() >= 1 ? true : false;
		
		// onSuccess fires only on the frame the condition changes from unmet to met.
		if (!_success && condition && onSuccess != null)
		{
			onSuccess ();
		}
		_success = condition;
	}

	void bossDefeated()
	{
		if (!_successEvaluated)
		{
			// Reaching the threshold before the death counts as success, so only an unmet
			// threshold is turned into a failure here.
			if (!_success)
			{
				_failure = true;
				if (onFailure != null)
				{
					onFailure ();
				}
			}
			_successEvaluated = true;
		}
	}

	public override void setStarConditionValue(string newValue){
		minimumGearDamage = 0;
		// float.TryParse writes 0 to its out value when parsing fails, so unreadable text leaves
		// the threshold at 0.
		float.TryParse (newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out minimumGearDamage);
	}
}
