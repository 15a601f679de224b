/*
 * Drops a beacon from above onto the ground, delivers the player there, and later warps the player
 * out again from the same spot. Update lowers the beacon each frame at beaconSpeed until y reaches
 * 0, then runs the landing step exactly once: impact effect, camera shake, warp effect, delayed
 * player activation and, outside multiplayer, a helper spawn. Camera shake then decays over time.
 * Once outside code enables leaving through setAllowLeaving and the player is alive, a player who
 * comes close is pulled in and warped away. Nearby non-friendly bodies are then pushed off, and
 * the player object is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerBeacon : MonoBehaviour, ITouchableItem
{
	public GameObject player;
	public GameObject collisionEffect;
	public GameObject warpEffect;
	public GameObject trail;
	public CameraFollow cameraScript;
	public LevelController levelController;
	public float activatePlayerDelay;
	public float activateWarpDelay;
	public float beaconSpeed;
	public float endGameDelay;
	public bool HidePlayerBeacon = false;

	private RoboBuddySpawner _roboBuddySpawner;
	private HealthHandler _playerHealthHandler;
	private bool _playerSpawned;
	private bool _allowLeaving;
	private bool _isLeaving;

	public PlayerBeacon()
	{

	}

	private void Awake()
	{
        LevelController.increaseMeshBounds(this.gameObject, 2.5f);
	}

	// Use this for initialization
	void Start () 
	{	
		// Without a levelController no spawner is cached, so the landing step skips spawning the
		// helper.
		if(levelController != null)
		{
			_roboBuddySpawner = levelController.GetComponent<RoboBuddySpawner>();
		}

		_playerSpawned = false;
		_allowLeaving = false;
		_isLeaving = false;
		// A hidden beacon only turns off its first child MeshRenderer and skips the opening shake
		// and sound. It still falls, lands and activates the player.
		if(HidePlayerBeacon)
        {
			GetComponentInChildren<MeshRenderer>().enabled = false;
		}
		else
        {
            cameraScript.shaking = 0.25f;
            AudioManager.Instance.playSound(SoundIds.SOUND_PIONEER_WARP_PART1);
        }
		_playerHealthHandler = player.GetComponent<HealthHandler>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The step can overshoot below 0; the landing block below snaps y back to exactly 0.
		if(transform.position.y > 0)
		{
			Vector3 position = transform.position;
			position.y -= Time.deltaTime * beaconSpeed;
			transform.position = position;
		}
		
		// _playerSpawned makes the landing block run once. It also gates the shake decay further
		// down.
		if(transform.position.y <= 0 && _playerSpawned == false)
		{
			_playerSpawned = true;
			trail.SetActive(false);

			Vector3 position = transform.position;
			position.y = 0;
			transform.position = position;

			//Hide string: skip particle and shaking, but still activate player and robobuddy
			if (!HidePlayerBeacon)
			{
				Instantiate(collisionEffect, transform.position, Quaternion.Euler(-90, 0f, 0f));
				
				// Shake spikes to 1.5, and lowerShaking drops it to 0.25 after 0.3 s. From there
				// the decay below removes a third per second, so 0.25 fades to 0 in about 0.75 s.
				cameraScript.shaking = 1.5f;
				StartCoroutine(lowerShaking());
				StartCoroutine(activateWarp());
                AudioManager.Instance.playSound(SoundIds.SOUND_PIONEER_WARP_PART2);
            }
			
			StartCoroutine(activatePlayer());
			if(_roboBuddySpawner != null && GameData.Instance.isMultiplayerSession() == false)
			{
				StartCoroutine(_roboBuddySpawner.spawnRoboBuddy(1f));
			}
		}
		
		if(_playerSpawned && cameraScript.shaking > 0f)
		{
			
			cameraScript.shaking -= Time.deltaTime/3f;
			if(cameraScript.shaking < 0)
			{
				cameraScript.shaking = 0;
			}
		}
		// Checked only when not already leaving and leaving is allowed, so a dead player is never
		// pulled in or warped.
		if (_isLeaving == false && _allowLeaving && _playerHealthHandler.isDead() == false)
		{
			// Squared distance, so 0.5 means about 0.71 units and 6 means about 2.45 units.
			float distance = (transform.position - player.transform.position).sqrMagnitude;
			if (distance < 0.5f)
			{
				// Set first so the warp-out runs only once, unless setLeaving(false) clears it
				// again.
				_isLeaving = true;

				player.transform.position = transform.position;
				GameObject teleportEffect = Instantiate(warpEffect);
				teleportEffect.transform.position = transform.position;
				AudioManager.Instance.playSound(SoundIds.SOUND_WARP_OUT);
				StartCoroutine(teleportPush(0.75f));
			}
			else if (distance < 6f)
			{
				// The pull applies only very close (squared distance under 1) or while the player
				// is walking to a target. It is per frame and not scaled by deltaTime. Example:
				// squared distance 2 moves the player (6-2)/120 ≈ 0.033 units each frame.
				if(distance < 1f || player.GetComponent<MovementHandler>().hasTarget())
				{
					Vector3 diff = transform.position - player.transform.position;

					float change = (6f - distance)/120f;
					player.transform.position += diff.normalized * change;
				}
				
			}
		}
	}
	
	/// <summary>
	/// After the delay, every object within 10 units whose health handler has an affectedBody and
	/// is not friendly gets pushed away. Then the player is hidden.
	/// </summary>
	private IEnumerator teleportPush(float delay)
	{
		yield return new WaitForSeconds(delay);
		List<ObjectInfo> objs = LevelInfo.Instance.getObjectsInArea(transform.position, 10f);
		for(int i = 0; i < objs.Count; i++)
		{
			Rigidbody phys = objs[i].healthHandler.affectedBody;
			if(phys)
			{
				if(objs[i].healthHandler.type != HealthType.TYPE_FRIENDLY)
				{
					Vector3 direction = (objs[i].obj.transform.position - transform.position).normalized;
					// y is replaced after normalizing, so the push always has an upward part.
					// Example: an object straight along +x gets (1,1,0)·5000.
					direction.y = 1f;
					phys.AddForce(direction * 5000f);
				}
			}
		}
		player.gameObject.SetActive(false);
	}
	
	private IEnumerator lowerShaking()
	{
		yield return new WaitForSeconds(0.3f);
		cameraScript.shaking = 0.25f;
	}
	private IEnumerator activateWarp()
	{
		yield return new WaitForSeconds(activateWarpDelay);
		GameObject teleportEffect = Instantiate(warpEffect);
		teleportEffect.transform.position = transform.position;
	}
	/// <summary>
	/// Places the player on the beacon facing diagonally and activates it. Outside live-event
	/// sessions it reports a mission.start event, with the planet sent as session level + 1.
	/// </summary>
	private IEnumerator activatePlayer()
	{
		yield return new WaitForSeconds(activatePlayerDelay);
		player.transform.position = transform.position;	
		player.transform.forward = new Vector3(-1f, 0f, -1f);
		player.SetActive(true);
		StartCoroutine(cameraScript.SetCameraGameOffset());

		if(!GameData.Instance.isLiveEventSession())
		{
			var properties = new SWRVE.EventBuilder();
			properties.AddParam("playerLevel", GameData.Instance.getPlayerLevel());
			properties.AddParam("planet", GameData.Instance.getSessionLevel() + 1);
			properties.AddParam("missionId", GameData.Instance.getTotalMissionNo());
			SWRVE.SendEvent("mission.start", properties);
			SWRVE.SendUserAttributes(false);
		}
		
		if(GhostController.Instance)
		{
			GhostController.Instance.spawnDebugGhosts();
		}
	}

	public void setAllowLeaving(bool value)
	{
		_allowLeaving = value;
	}

	public bool isLeavingAllowed()
	{
		return _allowLeaving;
	}

	/// <summary>
	/// Clearing this lets the warp-out check in Update fire again.
	/// </summary>
	public void setLeaving(bool value)
	{
		_isLeaving = value;
	}

	public bool isLeaving()
	{
		return _isLeaving;
	}

	/// <summary>
	/// Touch handler: while leaving is allowed, sends the player walking to the beacon and reports
	/// the touch as accepted.
	/// </summary>
	public bool touched()
    {
		if (_allowLeaving)
        {
			player.GetComponent<MovementHandler>().setTarget(transform.position);
			return true;
        }
		return false;
    }
}
