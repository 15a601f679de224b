/*
 * Tracks a timed capture. Time accrues only while its child ObjectiveCircle reports activation,
 * and a progress bar shows the fraction. On reaching captureTimeSeconds, it shrinks the circle,
 * marks itself completed, turns off its effects and collapses the bar 1.5 s later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShieldDisabler : MonoBehaviour
{
  public float captureTimeSeconds;
  public Image questProgress;
  public Image progressBase;
  public ParticleSystem effectBall;
  public ParticleSystem effectRay;

  private bool _isActive;
  private float _currentCaptureTime;

  private Hashtable _scaleArgs;
  private bool _completed;

  public ObjectiveCircle objectiveCircle { get; private set; }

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
      // An unlocked skill shortens capture time by its percentage; a value of 25 turns 20 s into
      // 15 s.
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
      // Once this branch runs, _isActive is cleared, so completion happens only once and later
      // frames skip Update's work.
      if (_currentCaptureTime >= captureTimeSeconds)
      {
        objectiveCircle.Shrink();
        _isActive = false;
        _completed = true;
        StartCoroutine(hideProgress());
        effectBall.gameObject.SetActive(false);
        effectRay.gameObject.SetActive(false);
      }
      // Runs after the completion branch in the same frame, so the bar is drawn full before it
      // hides.
      questProgress.fillAmount = GetProgress();
    }
  }

  IEnumerator hideProgress()
  {
    yield return new WaitForSeconds(1.5f);
    // Reuses the shared tween arguments with y set to 0 to flatten the bar vertically.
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
    return Mathf.Min(_currentCaptureTime / captureTimeSeconds, 1.0f);
  }

  public bool IsCompleted()
  {
    return _completed;
  }
}
