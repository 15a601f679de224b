/*
 * Wraps a HealthHandler so a destroyable target reports objective state: finished when dead,
 * progress as the fraction of health lost, and complete forces death by setting health to 0.
 */
using UnityEngine;

[RequireComponent (typeof(HealthHandler))]
public class ObjectiveDestroyTarget : MonoBehaviour {

	private HealthHandler _healthHandler;

	void Start () {
		_healthHandler = GetComponent<HealthHandler> ();
	}

	public void complete()
	{
		_healthHandler.setHealth(0f);
	}

	public bool isFinished () {
		if(_healthHandler == null) _healthHandler = GetComponent<HealthHandler>();
		return _healthHandler.isDead ();
	}

	public float getProgress () {
		if(_healthHandler == null) _healthHandler = GetComponent<HealthHandler>();
		// E.g. 30% health remaining gives progress 0.7.
		return 1f - _healthHandler.getHealthPercentage ();
	}

	public bool isFailed () {
		return false;
	}

	public bool shouldTarget()
	{
		return false;
	}

	public GameObject getGameObject()
	{
		return gameObject;
	}
}
