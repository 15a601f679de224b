/*
 * A spinning pickup that, one second after it starts, locks onto the first player whose position
 * is within ATTRACT_DISTANCE on the ground plane. It then flies toward that collider and, once
 * close enough, records the currency, plays a sound, shows a floating localized amount and
 * disables or destroys itself. Every enabled instance sits in one shared static list, which the
 * static queries scan to find the nearest collectible or to pull nearby ones toward a given
 * object. reset clears the target and restarts the delay so a pooled instance can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectibleHandler : MonoBehaviour, IResetable
{
	const float MOVE_SPEED = 10;

	public static float ATTRACT_DISTANCE = 3;
	public CoinsSources coinSource;
	public GameCurrency currencyType;
	/// <summary>
	/// Shared by all instances and kept in step with enabled state through OnEnable and OnDisable.
	/// </summary>
	static List<CollectibleHandler> collectibles = new List<CollectibleHandler>();
	float _collectDistance;
	Collider _attractedCollider;
	float _activeAttractTime;

	[HideInInspector]
	public bool DestroyInstedOfDisabling;
	public SoundIds pickupSoundId = SoundIds.SOUND_NONE;
	public int currencyAmount = 1;
	
	void Start()
	{
		_activeAttractTime = Time.time + 1;
		transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
		// Pickup range is the capsule radius scaled by the x scale, plus one unit: radius 0.5 at
		// scale 2 gives 2. It is compared squared in Update, and the object needs a
		// CapsuleCollider.
		_collectDistance = GetComponent<CapsuleCollider>().radius * transform.localScale.x + 1;
	}

	// Update is called once per frame
	void Update()
	{
		transform.Rotate(0, Time.deltaTime * 180, 0);
		// Players are searched only while there is no target and the delay has passed. Once a
		// target is found it is kept until reset.
		if (_attractedCollider == null && Time.time > _activeAttractTime)
		{
			List<GameObject> players = LevelController.Instance.getPlayers();
			for (int i = 0; i < players.Count && _attractedCollider == null; i++)
			{
				_attractedCollider = getAttractedCollider(players[i]);
			}
		}
		
		if (_attractedCollider)
		{
			// Moves at MOVE_SPEED units per second toward the collider's bounds center. The pickup
			// check below measures in 3D to the collider's transform position instead.
			transform.position += (_attractedCollider.bounds.center - transform.position).normalized * Time.deltaTime * MOVE_SPEED;
			if ((transform.position - _attractedCollider.transform.position).sqrMagnitude < _collectDistance*_collectDistance)
			{
				collect();
			}
		}
	}

	void collect()
	{
		GameData.Instance.recordCollectible(currencyType, currencyAmount, coinSource);
		if (pickupSoundId != SoundIds.SOUND_NONE)
		{
			AudioManager.Instance.playSound(pickupSoundId);
		}
		string currencyText = "COINS_DROP";
		Color color = new Color(1f, 0.93f, 0);
		if (currencyType == GameCurrency.GEMS)
		{
			currencyText = "GEMS";
			color = new Color(0.08f, 0.82f, 0.18f);
		}

		GameObject floaterText = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_CANVAS_FLOATER_TEXT);
		floaterText.transform.position = transform.position + Vector3.up;
		TextFloatFade floaterFade = floaterText.GetComponent<TextFloatFade>();
		floaterFade.Animate();
		floaterFade.text.text = Localizer.Instance.getLocalizedText(currencyText) + " +" + currencyAmount;
		floaterFade.text.color = color;
		// reset the collectible
		if (!DestroyInstedOfDisabling)
		{
			gameObject.SetActive(false);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void SetAttractedCollider(Collider targetCollider)
	{
		_attractedCollider = targetCollider;
	}
	Collider getAttractedCollider(GameObject potentialAttractor)
	{
		Collider collider = potentialAttractor.GetComponent<Collider>();
		if (collider != null)
		{
			// ignore the y component
			Vector3 pos = transform.position;
			Vector3 otherPos = collider.transform.position;
			// A square box test on x and z comes before the exact circle test. With
			// ATTRACT_DISTANCE 3, an offset of (2.5, 2.5) passes the box, but 12.5 is above 9, so
			// it is rejected.
			bool craftingConditionsAreFilled = otherPos.x < pos.x + ATTRACT_DISTANCE && otherPos.z < pos.z + ATTRACT_DISTANCE && otherPos.x > pos.x - ATTRACT_DISTANCE && otherPos.z > pos.z - ATTRACT_DISTANCE;
			if (craftingConditionsAreFilled)
			{
				pos.y = otherPos.y = 0;
				float sqrDist = (pos - otherPos).sqrMagnitude;
				if (sqrDist < ATTRACT_DISTANCE * ATTRACT_DISTANCE)
				{
					return collider;
				}
			}
		}
		return null;
	}

	public bool IsCurrentlyAttracted()
	{
		return _attractedCollider != null;
	}

    /// <summary>
    /// Returns the closest collectible strictly inside maxDistance, measured in 3D and compared
    /// squared. Returns null when the list is empty or nothing is in range.
    /// </summary>
    public static CollectibleHandler GetCollectibleCloseToLocation(Vector3 position, float maxDistance)
    {
        float minDistance = float.MaxValue;
        CollectibleHandler closestCollectible = null;

        for (int i = 0; i < collectibles.Count; i++)
        {
            float distance = Vector3.SqrMagnitude(position - collectibles[i].transform.position);

            if (distance < minDistance && distance < maxDistance * maxDistance)
            {
                minDistance = distance;
                closestCollectible = collectibles[i];
            }
        }

        return closestCollectible;
    }

    /// <summary>
    /// Hands the target's collider to every unattracted collectible within ATTRACT_DISTANCE on the
    /// ground plane. Returns true if any collectible was unattracted when checked, including ones
    /// out of range and ones attracted in this call.
    /// </summary>
    public static bool CollectCollectiblesCloseToObject(GameObject targetObject)
    {
		bool existsUnattractedCollectible = false;

		for (int i = 0; i < collectibles.Count; i++)
		{
			if (!collectibles[i].IsCurrentlyAttracted())
			{
				Vector3 pos = collectibles[i].transform.position;
				Vector3 otherPos = targetObject.transform.position;
				pos.y = otherPos.y = 0;
				float sqrDist = (pos - otherPos).sqrMagnitude;
				if (sqrDist < ATTRACT_DISTANCE * ATTRACT_DISTANCE)
				{
					collectibles[i].SetAttractedCollider(targetObject.GetComponent<Collider>());
				}

				existsUnattractedCollectible = true;
			}
		}

        return existsUnattractedCollectible;
    }

	void OnEnable()
	{
		// Start runs only once per object, so a pooled collectible that is disabled and then
		// re-enabled is added back here.
		collectibles.Add(this);
	}

	void OnDisable()
	{
		collectibles.Remove(this);
	}

	/// <summary>
	/// Does not add itself to the list; re-enabling does that through OnEnable.
	/// </summary>
	public void reset()
	{
		_attractedCollider = null;
		_activeAttractTime = Time.time + 1;
		transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
	}
}
