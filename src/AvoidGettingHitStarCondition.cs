/*
 * Keeps a star only while the player's HealthHandler reports zero total damage. update polls this
 * each frame and fires onFailure once, on the first hit. On boss levels the result is settled by
 * bossDefeated when the boss dies. On other levels success is granted when the player beacon
 * starts leaving with no failure.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/AvoidGettingHitStarCondition")]
public class AvoidGettingHitStarCondition : StarConditionScript
{
	HealthHandler _healthHandler;

	GameObject _boss;

	bool _isBossLevel;
	/// <summary>
	/// Set by bossDefeated so that hits taken after the boss dies no longer change _failure.
	/// </summary>
	bool BossAlreadyDefeated;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init (starIcon, progressFill, description);
		_healthHandler = LevelController.Instance.player.GetComponent<HealthHandler> ();

		_isBossLevel = GameData.Instance.isBossLevel ();
	}

	public override float getProgress()
	{
		// Either case gives 0: any recorded damage above zero, or an earlier failure. Progress is
		// all or nothing.
		return _healthHandler.getTotalDamage() <= 0 && !_failure ? 1 : 0;
	}

	public override string getDescription()
	{
		return Localizer.text("STAR_CONDITION_AVOID_GETTING_HIT");
	}

	public override void update()
	{
		bool conditionFailed = getProgress() < 1;
		if (!BossAlreadyDefeated)
		{
			// Reading the old _failure before overwriting it makes onFailure fire only on the
			// change into failure, not on every later frame.
			if (!_failure && conditionFailed && onFailure != null)
			{
				onFailure ();
			}
			_failure = conditionFailed;
		}
		
		if(_isBossLevel){
			// The boss may not exist yet at init, so the search repeats each frame until one is
			// found, and then its death callback is added.
			if (_boss == null)
			{
				BossEnemyHandler bossEnemy = FindObjectOfType<BossEnemyHandler> ();
				_boss = bossEnemy ? bossEnemy.gameObject : null;

				if (_boss)
				{
					_boss.GetComponent<HealthHandler> ().addOnDeathCallback (new SimpleCallback(bossDefeated));
				}
			}
		}
		else if (!_failure && LevelController.Instance.playerBeacon.isLeaving() && !_success)
		{
			_success = true;
			if (onSuccess != null)
			{
				onSuccess ();
			}
		}
	}

	void bossDefeated()
	{
		// Guards against the verdict being run a second time if the death callback fires again.
		if (!_successEvaluated)
		{
			BossAlreadyDefeated = true;
			_success = getProgress() > 0;
			if (_success && onSuccess != null)
			{
				onSuccess ();
			}
			_successEvaluated = true;
		}
	}
}
