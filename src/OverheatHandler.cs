/*
 * Tracks weapon temperature on a 0 to 100 scale. Each shot adds heat in proportion to the time
 * since the previous shot, and cooling removes heat over coolingTime in steps at most every 0.1 s.
 * While overheated, Update counts overheatPause down once per second and then starts cooling;
 * reaching 0 clears the overheat state, removes the spawned effect and empties the indicator.
 * Initialization must run first, because it loads the timings from WeaponSpecs and finds the gun
 * the effect attaches to.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverheatHandler : MonoBehaviour {

  [Header("Overheat settings")]
  [Tooltip("Path to weapon overheat effect")]
  public string OverheatEffectPath;
  [Tooltip("Must be filled image")]
  public Image CoolingIndicator;
  [Tooltip("Image effect for overheat state")]
  public Image OverheatIndicator;
  public GameObject CoolingIndicatorBase;

  private GameObject overheatEffect;
  private WeaponSpecs weaponSpecs;
  private float overheatTime = 10f;
  private float overheatLastBulletTime = -1f;

  private bool isOverheat;
  public bool IsOverheat{get{ return isOverheat; } set{ isOverheat = value; } }

  private bool sentOverheatMessage;
  public bool SentOverheatMessage{get{ return sentOverheatMessage; } set{ sentOverheatMessage = value; } }

  private bool _isOverheatEffectSpawned = false;

  private bool isCooling;
  public bool IsCooling{get{ return isCooling; }}

  private float weaponTemperature;
  public float WeaponTemperature{get{ return weaponTemperature; }}

  private float overheatWeaponTemperature;
  public float OverheatWeaponTemperature{get{ return overheatWeaponTemperature; }}

  private float coolingPause;
  public float CoolingPause{get{ return coolingPause;}}

  private float overheatPause;
  private float overheatTimeStamp;
  private float coolingTimeStamp;
  private float coolingTime;

  private GameObject _playerGun;

  private float previousCoolingTimeStamp = -1;
  private void Update()
  {
    if(isCooling==true && (Time.time-coolingTimeStamp) >= 0.1f)
    {
      WeaponCoolingProcess();
    }

    if(isOverheat == true)
    {
      if((Time.time-overheatTimeStamp) >= 1f && isCooling==false)
      {
        overheatTimeStamp = Time.time;
        // Counts the pause down once per second while not cooling; with overheatPause 2, cooling
        // starts after the third tick takes it to -1.
        overheatPause--;
      }
      else
      {
        weaponOverheated();
      }
    }
  }

  public void Initialization(WeaponSpecs specs)
  {
    weaponSpecs = specs;

    isOverheat = false;
    _isOverheatEffectSpawned = false;
    sentOverheatMessage = false;
    isCooling = false;

    if(CoolingIndicatorBase)
    {
      CoolingIndicatorBase.SetActive(true);
    }

    weaponTemperature = 0;
    // The overheat threshold is fixed at 100, whatever the specs say.
    overheatWeaponTemperature = 100f;
    overheatTime = weaponSpecs.overheatTime;
    overheatPause = weaponSpecs.overheatPause;
    coolingPause = weaponSpecs.pauseBeforeCooling;
    coolingTime = weaponSpecs.coolingTime;

    _playerGun = Utils.findGameObjectWithTagRecursively (this.transform, "Weapon");
  }
  /// <summary>
  /// Clears heat and the overheat state at once, skipping the pause and the gradual cooling.
  /// </summary>
  public void CoolEntirely()
  {
      weaponTemperature=0;
      isOverheat = false;
      WeaponReady();
  }

  private void weaponOverheated()
  {
    if (OverheatIndicator) 
    {
        OverheatIndicator.gameObject.SetActive (true);

        if (_isOverheatEffectSpawned == false && _playerGun != null) {
            // Spawned once per overheat under the gun, 3 units along its local z; the flag is
            // cleared when cooling finishes.
            overheatEffect = (GameObject)Instantiate (Resources.Load (OverheatEffectPath), _playerGun.transform);
            overheatEffect.transform.localPosition = new Vector3 (0f, 0f, 3f);
            overheatEffect.transform.localRotation = Quaternion.Euler (new Vector3 (90f, 0f, 0f));
            _isOverheatEffectSpawned = true;
        }
    }

    isOverheat = true;

    if(isCooling==false && overheatPause < 0)
    {
      if (OverheatIndicator) {
          OverheatIndicator.gameObject.SetActive (false);
      }
        
      overheatPause = weaponSpecs.overheatPause;
      StartWeaponCoolingProcess();
    }
  }

  //Cooling process method, running from update while isCooling == true
  private void WeaponCoolingProcess()
  {
    float tempCodTimeStamp = coolingTimeStamp;
    coolingTimeStamp = Time.time;
    float timeDifference = coolingTimeStamp - tempCodTimeStamp;
    // A stamp of -1 marks a fresh cooling run, so the first step removes nothing and only starts
    // the clock.
    if(tempCodTimeStamp == -1)
    {
      timeDifference = 0;
    }

    // Example: a coolingTime of 5 removes 20 per second, so a full 100 cools in 5 s.
    float diff = timeDifference / coolingTime * 100;
    weaponTemperature -= diff;

    if(CoolingIndicator)
    {
      CoolingIndicator.fillAmount = Mathf.Clamp(weaponTemperature / overheatWeaponTemperature, 0, 1);
    }

    //If cooling > overheated than overheated must be false
    if(weaponTemperature <= 0f)
    {
      if(isOverheat)
      {
        isOverheat = false;
      }

      if (OverheatIndicator) {
          OverheatIndicator.gameObject.SetActive (false);
      }
        
      _isOverheatEffectSpawned = false;
      weaponTemperature = 0;
      WeaponReady();
    }
  }

  //Call this method once weapon is fired
  public void StartWeaponCoolingProcess()
  {
    if(CoolingIndicatorBase)
    {
      CoolingIndicatorBase.SetActive(true);
    }
    if(weaponTemperature > 0)
    {
      isCooling = true;
    }

		// The next shot is then treated as a first shot and adds only 0.01.
		overheatLastBulletTime = -1;
  }

  //Once stop firing call this method
  public void StopWeaponCoolingProcess()
  {
    isCooling = false;
    // Resetting the stamp makes the next cooling run start with zero elapsed time.
    coolingTimeStamp = -1;
  }

  //Once cool is finished
  private 
  void WeaponReady()
  {
    isCooling = false;
    sentOverheatMessage = false;
    if(overheatEffect)
    {
      Destroy(overheatEffect);
    }

    if(CoolingIndicator)
    {
      CoolingIndicator.fillAmount = 0;
    }
  }

  public void SetNewWeaponTemperature()
  {
		float lastBulletTime = overheatLastBulletTime;
		overheatLastBulletTime = Time.time;
		float bulletTemperature = 0;
		if (lastBulletTime > 0) {
			// Example: an overheatTime of 10 and shots 0.5 s apart add 5 each, so about 10 s of
			// steady fire adds 100.
			bulletTemperature = ((overheatLastBulletTime - lastBulletTime) / overheatTime) * 100;
		} else {
			bulletTemperature = 0.01f;
		}
		weaponTemperature += bulletTemperature;
		coolingTimeStamp = -1;
  }

}
