/*
 * Runs one skill button on the HUD. init reads the skill's specs: cooldown, effect duration,
 * activation delay reduced by a passive percentage, and maximum simultaneous instances. activated
 * picks a spawn point, consumes an instance and starts handleDropItem. After the activation delay,
 * that coroutine either drops a pooled object from 100 units up or places it directly, and
 * onDropComplete then activates it. Update recomputes each frame the cooldown fill and countdown
 * text, expires instances older than the cooldown, and enables or disables the button.
 * SkillInstance records per-use timestamps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class SkillInstance
{
	public float timestamp;
	public GameObject skillObject;
	public bool isDead = false;

	/// <summary>
	/// -1 means unset. When an older instance expires, the next one gets these values so its charge
	/// bar restarts from that moment over only its remaining cooldown.
	/// </summary>
	public float tempStamp = -1;
	public float ownCooldown = -1;
}

public class SkillSlot : MonoBehaviour {

	public SkillIds id;
	
	public int skillIndex;

	public GameObject cooldownBase;
	public Image cooldownImage;

	public Image iconImage;

	public GameObject instanceCountBase;
	public Image instanceCountFill;
	public Text instanceCountText;
	public Text cooldownText;

	public HealthHandler playerHealthHandler;
	
	private SoundIds _useSoundId;

	private GameObject _skillOwner;

	private float _cooldownTime;
	private float _skillDuration;
	private float _skillDelay;
	private int _maxInstanceCount;
	/// <summary>
	/// When some instances remain, the cooldown fill shows progress over this 3-second gap since
	/// the latest use.
	/// </summary>
	private float _durationBetweenUsages = 3f;
	
	private float _timestamp;

	private List<SkillInstance> _instances;

	private float _targetFillAmount;

	//Smooth the time we display - Avoid display say "3 sec" then "1 sec"...
	//also show the same value in split second at different places
	private int _previousTimeDisplayed = -1;

	private Button _button;
	private bool _buttonInteractable;

	private int _currentInstanceCount;

	private void Start()
	{
		_button = GetComponent<Button>();
		_buttonInteractable = true;
	}

	private void Update()
	{
		float fillRate = 1;
		
		// Starts from the last shown value, so the text stays unchanged when no branch below
		// computes a new time.
		int timeToDsplayedInSec = _previousTimeDisplayed;

		//FillRate is based on "Progress over "lifelong max time" meaning it display when ability is usable and unusable
		//This does not reflect the "next usable time between clic" value
		
		if(_maxInstanceCount == 1)
		{
			// Example: cooldown 10, last use 4 seconds ago gives fill 0.4 and displays (int)6 = 6.
			fillRate = (Time.time - _timestamp) / _cooldownTime; // calcul a scale 0-1	
			if (fillRate > 1) {

				fillRate = 1;
			}

            timeToDsplayedInSec = (int)(_cooldownTime - (Time.time - _timestamp));
		}
		else if(_instances.Count == _maxInstanceCount) //if max number of instances reached show its oldest instance progress
        {
			// Instances are appended in use order, so index 0 is the oldest and the first to free
			// a slot.
			fillRate = (Time.time - _instances[0].timestamp) / _cooldownTime;
			timeToDsplayedInSec = (int)(_cooldownTime - (Time.time - _instances[0].timestamp));
        }
		else if (_instances.Count > 0)
        {
			fillRate = (Time.time - _instances[_instances.Count - 1].timestamp) / _durationBetweenUsages;
			timeToDsplayedInSec = (int)(_durationBetweenUsages - (Time.time - _instances[_instances.Count - 1].timestamp));
        }


		// If the value to display is diffrent than last frame > Update the text component
		if (_previousTimeDisplayed != timeToDsplayedInSec)
		{
			if (cooldownText)
			{
				// display the remaining time in HUD (static UI) last tile
				cooldownText.text = timeToDsplayedInSec.ToString();
			}
			_previousTimeDisplayed = timeToDsplayedInSec;
		}

		if(fillRate > 1)
		{
			fillRate = 1;
		}

		if (cooldownImage) {

			cooldownImage.fillAmount = fillRate;
		}
		if (cooldownBase) {
			
			if(fillRate >= 1) // avoid disturb player when all is charged
            {
				if (cooldownBase.activeSelf) {
					cooldownBase.SetActive (false);
				}
            }
            else // display cooldown
            {
				if (!cooldownBase.activeSelf) {
					cooldownBase.SetActive (true);
				}
            }

			
		}
		// Iterates backwards so RemoveAt does not skip entries. The instance that slides into
		// index i is restamped. Example: cooldown 10, next instance used at 3, removal at 10 gives
		// ownCooldown 10 - (10 - 3) = 3, so its bar fills over 3 seconds.
		for(int i = _instances.Count - 1; i >= 0; i--)
		{
			if(Time.time - _instances[i].timestamp > _cooldownTime)
			{
				updateInstanceCount(-1);
				_instances.RemoveAt(i);
				if(_instances.Count > i){
					_instances[i].tempStamp = Time.time;
					_instances[i].ownCooldown = _cooldownTime - (_instances[i].tempStamp- _instances[i].timestamp);
				}
			}
		}

		if(instanceCountFill)
		{
			if(_instances.Count > 0)
			{
				if (_instances[0].tempStamp != -1) {

					_targetFillAmount = (Time.time - _instances[0].tempStamp) / (_instances[0].ownCooldown);
				} else {

					_targetFillAmount = (Time.time - _instances[0].timestamp) / _cooldownTime;
				}
				instanceCountFill.fillAmount = _targetFillAmount;
			}else{
				instanceCountFill.fillAmount = 1;
			}
		}

		if(_button)
		{

			if (_buttonInteractable) {

				// The button is disabled when the external flag is off or when every instance is
				// in use.
				if(_instances.Count == _maxInstanceCount)
				{
					_button.interactable = false;
				}else{
					_button.interactable = true;
				}
			} else {
				_button.interactable = false;
			}
		}
	}

	/*
	 * Function to know if the skill is used AND in cooldown
	 */
    public bool isInCooldown()
    {
        // Only the most recent use counts. The initial `_timestamp` of -10000 makes this false
        // before any use.
        return ( Time.time - _timestamp ) < _cooldownTime;
    }

	public void setButtonInteractable(bool interactable)
	{
		_buttonInteractable = interactable;
	}

	public void init(SkillSpecs specs, GameObject skillOwner)
	{
		if(specs != null)
		{
			_skillOwner = skillOwner;
			_cooldownTime = specs.getCooldown();
			_skillDuration = specs.duration;
			SkillUpgradeType durationIncreaseUpgrade = GameData.Instance.getSkills().DurationIncreaseUpgrade;
			if (specs.skill.HasUpgradeType(durationIncreaseUpgrade))
			{
				// The upgrade's value replaces the base duration rather than adding to it.
				_skillDuration = specs.skill.GetSkillValue(durationIncreaseUpgrade);
			}
			float passiveDecreaseItemCD = GameData.Instance.getSkillValue(GameData.Instance.getSkills().PassiveDecreaseItemsCooldown.Id);
			// Example: a 20 percent passive gives coefCD 0.8, so an activationTime of 5 becomes a
			// 4-second delay.
			float coefCD = 1f - passiveDecreaseItemCD/100f;
			_skillDelay = specs.activationTime*coefCD;
			_maxInstanceCount = specs.getMaxInstanceCount();
			_instances = new List<SkillInstance>();

			if (instanceCountBase != null)
			{
				if (_maxInstanceCount == 1)
				{
					instanceCountBase.SetActive(false);
				}
				else
				{
					instanceCountBase.SetActive(true);
				}
			}

			if (iconImage != null)
			{
				iconImage.sprite = specs.skill.Icon;
			}

			id = specs.id;

			_useSoundId = specs.useSound;

			_timestamp = (-10000f);
		}

		// Runs even when specs is null, so the count text is refreshed either way.
		updateInstanceCount(0);
	}

	public void setSkillDelay(float delay)
	{
		_skillDelay = delay;
	}

	private void updateInstanceCount(int amount)
	{
		// The count is clamped at zero. The text shows free instances, for example max 3 with 1 in
		// use shows "2".
		_currentInstanceCount += amount;

		if (_currentInstanceCount < 0)
		{
			_currentInstanceCount = 0;
		}
		
		if(instanceCountText)
		{
			instanceCountText.text = string.Empty + (_maxInstanceCount - _currentInstanceCount);
		}
	}

	public int getInstanceCount()
	{
		return _currentInstanceCount;
	}

	public void activated(){


		// The skill can be used when there is no cooldown overlay, or when the overlay is hidden
		// (fill reached 1) and the player is alive and active in the hierarchy.
		if(cooldownBase == null || (cooldownBase.activeSelf == false && !playerHealthHandler.isDead() && playerHealthHandler.gameObject.activeInHierarchy))
		{
			GameObject skill = ListConfig<SkillSpecs,SkillIds>.getFromPool(id);

			// This pooled object supplies the owner and spawn positions. The placed object is
			// fetched from the pool again in the coroutines.
			skill.SetActive(false);
			Activatable activatable = skill.GetComponent<Activatable>();
			activatable.setOwner(_skillOwner);

			Vector3[] spawnPositions = activatable.getSpawnPosition();

			Vector3? spawnPosition = null;

			if(activatable.dropFromOrbit)
			{//raycast down every drop location until we find one that hit the floor
				for(int i = 0; !spawnPosition.HasValue && i < spawnPositions.Length; i++)
				{
					// A sphere of radius 0.5 is cast from 3 units above down for 5 units. A point
					// is accepted when every hit is on the TerrainPlane layer, and also when
					// nothing is hit.
					RaycastHit[] hits = Physics.SphereCastAll(new Ray(spawnPositions[i] + Vector3.up * 3f, Vector3.down),0.5f,5f);
					int terrainLayer = LayerMask.NameToLayer("TerrainPlane");
					spawnPosition = spawnPositions[i];
					for(int j = 0; j < hits.Length; j++)
					{
						if(hits[j].collider.gameObject.layer != terrainLayer)
						{
							spawnPosition = null;
						}
					}
				}
			}
			else if(spawnPositions.Length > 0)
			{
				spawnPosition = spawnPositions[0];
			}

			if(!spawnPosition.HasValue)
			{
				// Returning before the timestamp and count update means a failed placement costs
				// no cooldown or instance.
				return; //no valid spawn position found
			}

			_timestamp = Time.time;

			updateInstanceCount(1);

			AudioManager.Instance.playSound(_useSoundId);

			if (activatable.dropFromOrbit)
			{
				//create item beacon
				GameObject g = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_ITEM_BEACON);
				g.transform.position = spawnPosition.Value;
				ItemBeacon b = g.GetComponent<ItemBeacon>();
				b.init(_skillDelay);
			}
	
			// Only skills with a non-zero duration are tracked as instances, but the instance is
			// still passed on so the coroutines can record the spawned object.
			SkillInstance inst = new SkillInstance();

			if (_skillDuration != 0)
			{
				inst.isDead = false;
				inst.timestamp = Time.time;
				_instances.Add(inst);
			}
			
			StartCoroutine(handleDropItem(_skillDelay, activatable.dropFromOrbit, spawnPosition.Value, inst));

			GameData.Instance.recordItemUsed(skillIndex);

			AudioManager.Instance.playSound(SoundIds.SOUND_VOICE_DEPLOYING);
		}
	}

	private IEnumerator onDropComplete(float delay, Activatable item, Vector3 position, SkillInstance inst)
	{
	    yield return new WaitForSeconds(delay);

	    if (item == null)
	    {
			GameObject skill = ListConfig<SkillSpecs,SkillIds>.getFromPool(id);
			item = skill.GetComponent<Activatable>();
			inst.skillObject = skill;
	    }

	    if (item.resetOnDropComplete)
	    {
		    IResetable[] resetables = item.GetComponentsInChildren<IResetable>();
		    foreach (IResetable resetable in resetables)
		    {
			    resetable.reset();
		    }
	    }

		// Also snaps a dropped item exactly onto the target after its move tween.
		item.gameObject.transform.position = position;
		item.gameObject.SetActive(true);

	    // An absolute end time, or -1 when there is no duration. Example: duration 8 at time 100
	    // gives 108.
	    float effectTime = -1f;
	    if ( _skillDuration > 0 )
	        effectTime = Time.time + _skillDuration;

		item.activate(effectTime);

		LineRenderer renderer = item.GetComponent<LineRenderer>();
		if (renderer && item.dropFromOrbit)
		{
		    renderer.enabled = false;
		    AudioManager.Instance.playSound(SoundIds.SOUND_PIONEER_WARP_PART2);
		}
	}

	private IEnumerator handleDropItem(float delay, bool isDropped, Vector3 position, SkillInstance inst)
	{
		yield return new WaitForSeconds(delay);

		if (isDropped)
		{
			GameObject skill = ListConfig<SkillSpecs,SkillIds>.getFromPool(id);
			Activatable activatable = skill.GetComponent<Activatable>();
			inst.skillObject = skill;

			float dropTime = 0.5f;
			
			activatable.gameObject.SetActive(true);
			// Starts 100 units above the target and moves down over 0.5 seconds. onDropComplete
			// waits the same 0.5 seconds before activating.
			activatable.gameObject.transform.position = position + Vector3.up *100;
			iTween.MoveTo(activatable.gameObject, position, dropTime);
	    
			StartCoroutine(onDropComplete(dropTime, activatable, position, inst));
			
			AudioManager.Instance.playSound(SoundIds.SOUND_PIONEER_WARP_PART1);
		}
		else
		{
			// Without a drop, onDropComplete gets no item and fetches one from the pool itself.
			StartCoroutine(onDropComplete(0, null, position, inst));
		}
	}
}
