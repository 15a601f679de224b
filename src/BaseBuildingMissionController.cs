using UnityEngine;

/// <summary>
/// The base defence's mission controller: a MissionController whose mission end also resolves the
/// attack on the base.
/// </summary>
public class BaseBuildingMissionController : MissionController
{
	private static BaseBuildingMissionController _baseInstance;

	public new static BaseBuildingMissionController Instance
	{
		get
		{
			if (_baseInstance == null)
			{
				_baseInstance = FindObjectOfType<BaseBuildingMissionController>();
			}
			return _baseInstance;
		}
	}

	private bool missionEnded;

	/// <summary>The defence was won: the attack counts as resolved (once).</summary>
	public void EndBaseMission()
	{
		if (missionEnded)
		{
			return;
		}
		missionEnded = true;
		GameObject baseControllerObject = GameObject.Find("BaseController");
		BaseController baseController = baseControllerObject != null ? baseControllerObject.GetComponent<BaseController>() : null;
		if (baseController != null)
		{
			baseController.FinishAttack();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (_baseInstance == this)
		{
			_baseInstance = null;
		}
	}
}
