/*
 * Represents one repairable part of a ship. Capture time accrues while its child ObjectiveCircle
 * is activated, and the progress bar mirrors the fraction. On reaching captureTimeSeconds, the
 * part shrinks its circle, plays its sound, stops its smoke trails, collapses the bar after 0.5 s
 * and raises OnPartRepaired.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShipPart : MonoBehaviour
{
  public float captureTimeSeconds;
  public Image questProgress;
  public Image progressBase;
  public ParticleSystem[] smokeTrails;

  private bool _isActive;
  private float _currentCaptureTime;

  private Hashtable _scaleArgs;
  private bool _completed;

  [Header("Sounds source")]
  public AudioSource ShipPartRepairedAudioSource;

  public ObjectiveCircle objectiveCircle { get; private set; }

  public delegate void ShipPartStatus();
  /// <summary>
  /// Raised once, from repairedCompleted; ObjectiveRepairShip subscribes to it to check whether the
  /// whole ship is repaired.
  /// </summary>
  public event ShipPartStatus OnPartRepaired;

  private void Awake()
  {
    // Check for skills
    PioneerSkills skills = GameData.Instance.getSkills();
    float skillValue = 0;
    if (!skills.PassiveFasterObjectiveCompletion.IsLocked())
    {
      skillValue = GameData.Instance.getSkillValue(skills.PassiveFasterObjectiveCompletion.Id) / 100f;
    }
    if (skillValue > 0)
    {
      // The unlocked skill percentage cuts capture time; a value of 40 turns 10 s into 6 s.
      captureTimeSeconds *= (1f - skillValue);
    }

    objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
    objectiveCircle.gameObject.SetActive(false);

    _scaleArgs = new Hashtable
      {
        {"easeType", iTween.EaseType.spring},
        {"y", 2.0f},
        {"time", 0.5f},
        {"islocal", true}
      };

    progressBase.gameObject.SetActive(false);
  }

  private void Update()
  {
    if (_isActive)
    {
      if (objectiveCircle.isActivated())
      {
        _currentCaptureTime += Time.deltaTime;
      }
      if (_currentCaptureTime >= captureTimeSeconds)
      {
        repairedCompleted();
      }
      questProgress.fillAmount = GetProgress();
    }
  }

  private void repairedCompleted()
  {
    objectiveCircle.Shrink();
    // Clearing _isActive stops Update from calling this again, so the sound and event fire only
    // once.
    _isActive = false;
    _completed = true;
    playRepairedSound();
    StartCoroutine(hideProgress());
    for (int i = 0; i < smokeTrails.Length; i++)
    {
      var em = smokeTrails[i].emission;
      em.enabled = false;
    }
    if (OnPartRepaired != null)
    {
      OnPartRepaired();
    }
  }

  private void playRepairedSound()
  {
    if (ShipPartRepairedAudioSource != null)
    {
      ShipPartRepairedAudioSource.Play();
    }
  }

  IEnumerator hideProgress()
  {
    yield return new WaitForSeconds(0.5f);
    _scaleArgs["y"] = 0;
    iTween.ScaleTo(progressBase.gameObject, _scaleArgs);
  }

  public void SetColor(Color color)
  {
    objectiveCircle.SetActiveColor(color);
  }

  public void SetActive()
  {
    progressBase.gameObject.SetActive(true);
    objectiveCircle.gameObject.SetActive(true);
    _isActive = true;
  }

  public float GetProgress()
  {
    // Clamped so overshoot from the last frame's deltaTime still reads as 1; for example, 10.03 s
    // of a 10 s capture gives 1.
    return Mathf.Min(_currentCaptureTime / captureTimeSeconds, 1.0f);
  }

  public bool IsCompleted()
  {
    return _completed;
  }
}
