/*
 * Places and starts an object spawned for the player. With autoTargeting, getSpawnPosition returns
 * one point ahead of the bullet spawn, toward the closest target or along the facing. With
 * setTarget, it returns one point ahead along the facing. Otherwise it returns eight points in a
 * ring around the player. activate gives the player to a SelfExploder, starts SpawnItems and, for
 * targeted objects, aims the MovementHandler. The aim uses the _target and _playerForward stored
 * by the last getSpawnPosition call. _player must come from setOwner or an earlier activation
 * before getSpawnPosition runs.
 */
using UnityEngine;

public class PlayerSpawned : Activatable
{
    public bool setTarget;
    public bool autoTargeting;

    private GameObject _player;
    private GameObject _target;
    private Vector3 _playerForward;

    public override Vector3[] getSpawnPosition()
    {
        if (autoTargeting)
        {
            ShootingHandler shootingHandler = _player.GetComponent<ShootingHandler>();
            if (shootingHandler != null)
            {
                _target = shootingHandler.getClosestTarget();
                if (_target)
                {
                    _playerForward = _target.transform.position - _player.transform.position;
                    // Removing y keeps the aim flat when the target stands higher or lower.
                    _playerForward = new Vector3(_playerForward.x, 0, _playerForward.z);
                }
                else
                {
                    _playerForward = _player.transform.forward;
                }
                _playerForward.Normalize();
                // The point lies one unit from the bullet spawn in the aim direction.
                return new Vector3[] { shootingHandler.bulletSpawn.position + _playerForward };
            }
        }

        if (setTarget)
        {
            ShootingHandler shootingHandler = _player.GetComponent<ShootingHandler>();
            if (shootingHandler != null)
            {
                // Reached when autoTargeting is off, or when the player has no ShootingHandler.
                return new Vector3[] { shootingHandler.bulletSpawn.position + _player.transform.forward };
            }
        }

        Vector3[] points = new Vector3[8];

        for (int i = 0; i < 8; i++)
        {
            // Angles run from 67.5° in 45° steps at radius 1.5. For example, i = 1 gives 112.5°
            // from the facing.
            points[i] = Quaternion.AngleAxis(45 * (i + 1.5f), Vector3.up) * _player.transform.forward * 1.5f + _player.transform.position;
        }
        return points;
    }

    public override void activate(float end)
    {
        base.activate(end);

        if (_player == null)
        {
            _player = LevelController.Instance.player;
        }

        if (GetComponent<SelfExploder>())
        {
            GetComponent<SelfExploder>().assignOwner(_player);
        }

		if (GetComponent<SpawnItems>())
		{
			GetComponent<SpawnItems>().activate();
		}

        if (setTarget || autoTargeting)
        {
            ShootingHandler shootingHandler = _player.GetComponent<ShootingHandler>();
            if (shootingHandler != null)
            {
                MovementHandler movementHandler =  GetComponent<MovementHandler>();
                if (movementHandler != null)
                {
                    // A target the ShootingHandler already holds takes precedence over the one
                    // stored by getSpawnPosition.
                    if (shootingHandler.getTarget() == null)
                    {
                        if (_target)
                        {
                            // The player is turned to face the stored target before the object is
                            // aimed at it.
                            _player.transform.forward = _playerForward;
                            movementHandler.setTarget(_target);
                        }
                        else
                        {
                            // With no target at all, the object heads for a point 10 units ahead
                            // of the player.
                            movementHandler.setTarget(_player.transform.position + _player.transform.forward * 10f);
                        }
                    }
                    else
                    {
                        movementHandler.setTarget(shootingHandler.getTarget());
                    }
                }
            }
        }
    }

    public override void deactivate()
    {
        HealthHandler hh = GetComponent<HealthHandler>();
        SelfExploder se = GetComponent<SelfExploder>();

        // The object dies through its health when it has any, otherwise it explodes. An object
        // with neither is left as it is.
        if (hh)
        {
            hh.setHealth(0);
        }
        else if (se)
        {
            se.explode();
        }
    }

    public override void setOwner(GameObject owner)
    {
        _player = owner;
    }
}
