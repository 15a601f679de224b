/*
 * Runs a repair objective made of child ShipPart components. Awake subscribes to each part's
 * repair event and hides the ship's own capture circle, and SetActive activates every part. Each
 * repaired part triggers a check that completes the objective once no part remains unfinished.
 * Completion reports to MissionController, disables the listed colliders, and after delays sets
 * the animator's completion flag and deactivates objectToDestroy. While active, the first time any
 * part gains progress the attached EnemySpawner is switched on. Capture range and position follow
 * the first unfinished part, falling back to the ship's own circle.
 */
using System.Collections;
using UnityEngine;

public class ObjectiveRepairShip : MonoBehaviour, IObjectiveHandler
{
  public GameObject objectToDestroy;
  public int objectiveExp;
  public AnimationCurve expCurve;
  public Collider[] collidersDisabledOnComplete;
  [Header("Names")]
  public string ObjectiveName;
  public string captureText;
  public string capturingText;

  private EnemySpawner _spawner;
  /// <summary>
  /// Set once, so the spawner is activated only on the first frame that progress rises above zero.
  /// </summary>
  private bool _spawnerActivated;

  private ObjectiveCircle _objectiveCircle;
  private bool _isActive;
  /// <summary>
  /// shipCanFly and _objectiveComplete together keep missionCompleted from being started more than
  /// once.
  /// </summary>
  private bool shipCanFly;
  private bool _objectiveComplete;
  private Color _indicatorColor;
  private float _captureTimeAdjusted;
  private Hashtable _scaleArgs;

  private IngameTextHandler _ingameText;
  private string _textCapture;
  private string _textCapturing;

  private ShipPart[] shipParts;
  private bool _isFinished;

  private void Awake()
  {
    _ingameText = GetComponent<IngameTextHandler>();
    _textCapture = Localizer.text(captureText);
    _textCapturing = Localizer.text(capturingText);
    shipParts = GetComponentsInChildren<ShipPart>();
    for (int i = 0; i < shipParts.Length; i++)
    {
      shipParts[i].OnPartRepaired += PartRepaired;
    }
    _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
    _objectiveCircle.gameObject.SetActive(false);

    _scaleArgs = new Hashtable
      {
        {"easeType", iTween.EaseType.spring},
        {"y", 2.0f},
        {"time", 0.5f},
        {"islocal", true}
      };

    _spawner = GetComponent<EnemySpawner>();
    _spawner.setActive(false);
    _spawnerActivated = false;
  }

  private void Start()
  {
    for (int i = 0; i < shipParts.Length; i++)
    {
      shipParts[i].SetColor(GetColor());
    }
  }

  private void Update()
  {
    if (_isActive)
    {
      float progress = 0f;
      // With no parts the average is skipped, avoiding a division by zero, and the spawner is
      // never activated here.
      if (shipParts.Length > 0)
      {
        for (int i = 0; i < shipParts.Length; i++)
        {
          progress += shipParts[i].GetProgress();
        }
        progress /= shipParts.Length;
        if (progress > 0f && !_spawnerActivated)
        {
          _spawnerActivated = true;
          _spawner.setActive(true);
        }
      }
    }
  }

  IEnumerator hideProgress()
  {
    yield return new WaitForSeconds(1.0f);
    _ingameText.hideText();
  }

  /// <summary>
  /// Timing: the completion text shows for 2 s, the animator flag is set 1.5 s after completion,
  /// and objectToDestroy is deactivated 3 s after that, about 4.5 s in total.
  /// </summary>
  IEnumerator missionCompleted()
  {
    _objectiveComplete = true;
    _ingameText.showText(Localizer.text("OBJECTIVE_COMPLETE"), 2.0f);
    _isFinished = true;
    MissionController.Instance.ObjectiveCompleted(this, true);
    disableColliders();
    yield return new WaitForSeconds(1.5f);
    playFlightAnimationAndHideModel();
  }

  private void playFlightAnimationAndHideModel()
  {
    Animator animatorComponent = GetComponentInChildren<Animator>();
    if (animatorComponent)
    {
      animatorComponent.SetBool("isCompleted", true);
    }
    if (objectToDestroy)
    {
      StartCoroutine(delayedDestroy());
    }
  }

  private void hideUIWhenMissionComplete()
  {
    StartCoroutine(hideProgress());
  }

  private void disableColliders()
  {
    for (int i = 0; i < collidersDisabledOnComplete.Length; i++)
    {
      collidersDisabledOnComplete[i].enabled = false;
    }
  }

  private void checkShipRepaired()
  {
    // Ship Repaired
    bool repaired = isShipRepaired();
    // Reached only from part repair events, so a ship with no parts never completes through this
    // path.
    if (repaired && !shipCanFly)
    {
      shipCanFly = true;
      if (!_objectiveComplete)
      {
        StartCoroutine(missionCompleted());
      }
    }
  }

  IEnumerator delayedDestroy()
  {
    yield return new WaitForSeconds(3.0f);
    objectToDestroy.SetActive(false);
  }

  public void PartRepaired()
  {
    checkShipRepaired();
  }

  public string GetName()
  {
    return ObjectiveName;
  }

  public string GetLocalizedName()
  {
    return Localizer.text(ObjectiveName);
  }

  public void SetActive()
  {
    for (int i = 0; i < shipParts.Length; i++)
    {
      shipParts[i].SetActive();
    }
    _ingameText.showText(_textCapture);
    _isActive = true;
  }

  public bool IsFinished()
  {
    return _isFinished;
  }

  public bool IsActive()
  {
    return _isActive;
  }

  /// <summary>
  /// Each part contributes a third of its progress, so three finished parts give 1 while two
  /// finished parts give about 0.67.
  /// </summary>
  public float GetProgress()
  {
    float progress = 0f;
    for (int i = 0; i < shipParts.Length; i++)
    {
      progress += shipParts[i].GetProgress() / 3.0f;
    }
    return progress;
  }

  public bool IsTargetedByEnemies()
  {
    return false;
  }

  public bool HasSpawnPosition()
  {
    return true;
  }

  public Color GetColor()
  {
    return _indicatorColor;
  }

  public void SetColor(Color color)
  {
    _indicatorColor = color;
    _objectiveCircle.SetActiveColor(color);
    for (int i = 0; i < shipParts.Length; i++)
    {
      shipParts[i].SetColor(color);
    }
  }

  private bool isShipRepaired()
  {
    return getNumberOfPartsToRepair() == 0;
  }

  private int getNumberOfPartsToRepair()
  {
    int numberOfParts = 0;
    for (int i = 0; i < shipParts.Length; i++)
    {
      if (!shipParts[i].IsCompleted())
      {
        numberOfParts++;
      }
    }
    return numberOfParts;
  }

  /// <summary>
  /// Marks the objective finished and reports it with false, skipping the collider, text and
  /// animation steps of missionCompleted.
  /// </summary>
  public void DebugFinish()
  {
    _isFinished = true;
    MissionController.Instance.ObjectiveCompleted(this, false);
  }

  public bool ShowIndicatorArrow()
  {
    return true;
  }

  public int GetObjectiveExp()
  {
    // Example: objectiveExp 100 and a curve value of 12.6 at the player's level gives 100 + 13 =
    // 113.
    return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate((float)GameData.Instance.getPlayerLevel()));
  }

  public float GetCaptureRange()
  {
    // The order of shipParts from GetComponentsInChildren decides which unfinished part is
    // targeted; the range is one unit inside that circle's radius.
    for (int i = 0; i < shipParts.Length; i++)
    {
      if (!shipParts[i].IsCompleted())
      {
        return shipParts[i].objectiveCircle.Radius - 1.0f;
      }
    }
    return _objectiveCircle.Radius - 1.0f;
  }

  public Vector3 GetCapturePosition()
  {
    for (int i = 0; i < shipParts.Length; i++)
    {
      if (!shipParts[i].IsCompleted())
      {
        return shipParts[i].objectiveCircle.transform.position;
      }
    }
    return _objectiveCircle.transform.position;
  }
}
