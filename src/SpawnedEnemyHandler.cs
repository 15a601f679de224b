using UnityEngine;

/*
 * If spawned enemies move away fatser than a certain distance, kill them
 * 
 * Also if the player is too far, make them go faster as a movement hack to get to the player
*/
public class SpawnedEnemyHandler : MonoBehaviour
{
	/// <summary>
	/// The check compares squared distance against 27.5 * 27.5 = 756.25, which avoids a square
	/// root.
	/// </summary>
	float maxDistanceToPlayer = 27.5f;

	GameObject _player;

	MovementHandler _movementHandler;

	float _baseMovementSpeed;

	bool movementHack = false;

	void Start ()
	{
		_movementHandler = GetComponent<MovementHandler> ();

		if (_movementHandler)
		{
			_baseMovementSpeed = _movementHandler.speed;
		}
	}

	private void OnDisable ()
	{
		if (_movementHandler)
		{
			_movementHandler.speed = _baseMovementSpeed;
		}

		// Removes only this component, so a pooled enemy reused later no longer gets the range
		// checks.
		Destroy (this);
	}

	// Update is called once per frame
	void Update ()
	{
		if (_player == null)
		{
			_player = GameObject.Find ("Player");
		}

		if (_player)
		{
			float sqrDistance = Vector3.SqrMagnitude (transform.position - _player.transform.position);

			if (movementHack && _movementHandler)
			{
				// With movementHack on, speed is tripled beyond 20 units and restored within that
				// distance.
				if (sqrDistance > 20*20)
				{
					_movementHandler.speed = _baseMovementSpeed * 3;
				}
				else
				{
					_movementHandler.speed = _baseMovementSpeed;
				}
			}

			if (sqrDistance > (maxDistanceToPlayer * maxDistanceToPlayer))
			{
				AIHandler aiHandler = gameObject.GetComponent<AIHandler>();
				// Going through AIHandler lets the normal death handling run; objects without it
				// are just deactivated.
				if (aiHandler)
				{
					aiHandler.kill (false, false);
				}
				else
				{
					gameObject.SetActive (false);
				}
			}
		}
	}
}
