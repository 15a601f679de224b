/*
 * Follows the same flow as the hit condition, but failure here means the player's OverheatHandler
 * reported IsOverheat on any frame. Once _failure is set it never clears, so progress stays at 0.
 * Boss levels settle the star at the boss's death, and other levels settle it when the beacon
 * leaves.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName = "StarConditions", menuName = "Config/StarConditions/AvoidOverheatStarCondition")]
public class AvoidOverheatStarCondition : StarConditionScript
{
	OverheatHandler _overheatHandler;
 
	GameObject _boss;

	bool _isBossLevel;
	bool BossAlreadyDefeated;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init (starIcon, progressFill, description);
     
		_overheatHandler = LevelController.Instance.player.GetComponent<OverheatHandler> ();

		_isBossLevel = GameData.Instance.isBossLevel ();
	}

	public override float getProgress()
	{
		return !_failure ? 1 : 0;
	}

	public override string getDescription()
	{
		return Localizer.text("STAR_CONDITION_AVOID_OVERHEAT");
	}

	public override void update()
	{
		// Overheating after the boss is defeated is ignored, so the decided result cannot change.
		if (_overheatHandler.IsOverheat && !BossAlreadyDefeated)
		{
			if (!_failure && onFailure != null)
			{
				onFailure ();
			}
			_failure = true;
		}

		// Until the boss is found, the search runs again on each frame.
		if(_isBossLevel){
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
		if (!_successEvaluated)
		{
			BossAlreadyDefeated = true;
			// Success is simply having had no overheat before the boss died.
			_success = !_failure;
			if (_success && onSuccess != null)
			{
				onSuccess ();
			}
			_successEvaluated = true;
		}
	}
}
