/*
 * Runs a destroy-factory objective whose progress fills while the player activates the
 * ObjectiveCircle and drains otherwise. Enemies spawn while it fills. At a progress of 1 it
 * latches itself finished and asynchronously loads a bomb placed at a living player inside the
 * circle. It then starts delayedDestroyAnimation, which after 1.5 seconds spawns an explosion,
 * shakes the camera, removes the model and collider, reports completion and hides the UI.
 * OnDisable detaches any pending bomb callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ObjectiveDestroyPoisonousFactory : MonoBehaviour, IObjectiveHandler
{
    public float bombPlantingTime = 5f;
    /// <summary>
    /// Seconds of continuous activation to take progress from 0 to 1.
    /// </summary>
    public float TimeToFillSeconds = 10f;
    /// <summary>
    /// Seconds outside the circle for progress to drain from 1 to 0.
    /// </summary>
    public float TimeToUnfillSeconds = 5f;

    public Image timerProgressFill;
    public Image progressBase;
    public int objectiveExp;
    public AnimationCurve expCurve;
    public ParticleSystem[] particlesDisabledOnComplete;
    public GameObject[] objectsEnabledOnComplete;

    public Animator ModelAnimator;

    private EnemySpawner _spawner;
    private Hashtable _scaleArgs;
    private bool _isActive;

    private ObjectiveCircle _objectiveCircle;
    private bool _finishedConfirmed;
    private float _currentBombPlantingTime;
    private Color _indicatorColor;
    private IngameTextHandler _ingameText;
    private string _textPlant;
    private string _textPlanting;
    private string _textLureEnemies;
    private string _textKillEnemies;
    ResourceRequest AsyncResourceRequest;
    private Vector3 BombInstantiationPosition;

    /// <summary>
    /// Fill fraction kept in 0..1 by the clamp at the end of every Update.
    /// </summary>
    private float progress;

    private void Awake()
    {
        timerProgressFill.fillAmount = 0;

        _spawner = GetComponent<EnemySpawner>();
        _spawner.setActive(false);

        // Starts with y of 2; hideProgress overwrites y with 0 before tweening to collapse the
        // bar.
        _scaleArgs = new Hashtable
        {
            { "easeType", iTween.EaseType.easeInBack },
            { "y", 2f },
            { "time", 0.5f },
            { "islocal", true },
        };
        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        _objectiveCircle.gameObject.SetActive(false);
        progressBase.gameObject.SetActive(false);

        _ingameText = GetComponent<IngameTextHandler>();

        _textPlant = Localizer.text("OBJECTIVE_DESTROY_NEW_FACTORY");
        _textPlanting = Localizer.text("OBJECTIVE_PLANTING_BOMB");
        _textLureEnemies = Localizer.text("OBJECTIVE_LURE_ENEMIES");
        _textKillEnemies = Localizer.text("OBJECTIVE_KILL_ALL_ENEMIES");

        // Until both tutorial gameplay flags are set, the lure and plant prompts ask the player to
        // enter the circle instead.
        if (!GameData.Instance.tutorialFirstGameplayCompleted || !GameData.Instance.tutorialSecondGameplayCompleted)
        {
            _textLureEnemies = Localizer.text("OBJECTIVE_ENTER_CIRCLE");
            _textPlant = Localizer.text("OBJECTIVE_ENTER_CIRCLE");
        }
    }

    public bool IsFinished()
    {
        return _finishedConfirmed;
    }

    public bool isFailed()
    {
        return false;
    }

    public bool IsTargetedByEnemies()
    {
        return false;
    }

    public float GetProgress()
    {
        return progress;
    }

    private IEnumerator hideProgress()
    {
        yield return new WaitForSeconds(1.5f);

        _scaleArgs["y"] = 0;
        iTween.ScaleTo(progressBase.gameObject, _scaleArgs);
        _ingameText.hideText();
    }

    private GameObject findPlayerInTheCircle()
    {
        // Find player in the circle and lure bomb to him.
        var playerHealthHandlers = FindObjectsOfType<PlayerHealthHandler>();

        // find player in the area
        var magnitudeSquare = _objectiveCircle.Radius * _objectiveCircle.Radius;
        for (var p = 0; p < playerHealthHandlers.Length; p++)
        {
            if (!playerHealthHandlers[p].isDead())
            {
                var d = playerHealthHandlers[p].gameObject.transform.position - transform.position;
                if (d.sqrMagnitude <= magnitudeSquare)
                {
                    return playerHealthHandlers[p].gameObject;
                }
            }
        }

        return null;
    }

    private void Update()
    {
        if (_isActive && !_finishedConfirmed)
        {
            timerProgressFill.fillAmount = GetProgress();

            if (_objectiveCircle.isActivated())
            {
                // With TimeToFillSeconds 10 at 60 fps, each frame adds about 0.00167, reaching 1
                // after ten seconds of activation.
                progress += Time.deltaTime / TimeToFillSeconds;
                if (progress < 1)
                {
                    _ingameText.showText(_textPlanting);
                    _spawner.setActive(true);
                }
                else
                {
                    // Finishing is latched so this branch runs once; the bomb position is captured
                    // now because the load completes on a later frame.
                    _finishedConfirmed = true;
                    _objectiveCircle.Shrink(0f);
                    StartCoroutine(delayedDestroyAnimation());

                    BombInstantiationPosition = findPlayerInTheCircle().transform.position;
                    AsyncResourceRequest = Resources.LoadAsync("Prefabs/LevelPieces/Objectives/bomb");
                    AsyncResourceRequest.completed += BombAsyncRequestCompleted;

                    _ingameText.setText(Localizer.text("OBJECTIVE_DETONATING"), true);
                }
            }
            else
            {
                // May dip below 0 for a moment before the clamp below restores it.
                progress -= Time.deltaTime / TimeToUnfillSeconds;
                _ingameText.setText(Localizer.text("OBJECTIVE_DESTROY_NEW_FACTORY"), true);
            }
        }

        progress = Mathf.Clamp01(progress);
    }

    public void BombAsyncRequestCompleted(AsyncOperation asyncOperation)
    {
        // Parented to this objective, then moved to the world position captured at finish;
        // unsubscribing and clearing the request leaves OnDisable nothing to detach.
        var goTest = Instantiate(AsyncResourceRequest.asset, transform) as GameObject;
        goTest.transform.position = BombInstantiationPosition;

        AsyncResourceRequest.completed -= BombAsyncRequestCompleted;
        AsyncResourceRequest = null;
    }

    private void disableParticles()
    {
        for (int i = 0; i < particlesDisabledOnComplete.Length; i++)
        {
            particlesDisabledOnComplete[i].Stop();
        }
    }

    private void enableObjects()
    {
        for (var i = 0; i < objectsEnabledOnComplete.Length; i++)
        {
            objectsEnabledOnComplete[i].SetActive(true);

        }
    }

    private IEnumerator delayedDestroyAnimation()
    {
        yield return new WaitForSeconds(1.5f);
        // The explosion prefab loads asynchronously, and the coroutine waits for it before placing
        // it at the objective's origin.
        ResourceRequest request = Resources.LoadAsync("Prefabs/Particles/xplosion");
        yield return request;

        var particles = Instantiate(request.asset, transform) as GameObject;
        particles.transform.localPosition = Vector3.zero;

        var mainCamera = GameObject.FindWithTag("MainCamera");
        mainCamera.GetComponent<CameraFollow>().shake(0.25f, 1.5f, gameObject.transform.position);
        // Model removal, collider removal and the completion report happen 1.5 seconds plus load
        // time after progress reached 1.
        Destroy(ModelAnimator.gameObject);

        disableParticles();
        progressBase.gameObject.SetActive(false);
        Destroy(GetComponent<Collider>());

        MissionController.Instance.ObjectiveCompleted(this, true);

        _ingameText.showText(Localizer.Instance.getLocalizedText("OBJECTIVE_COMPLETE"));
        StartCoroutine(hideProgress());
    }

    public string GetName()
    {
        return "OBJECTIVE_DESTROY_NEW_FACTORY";
    }

    public string GetLocalizedName()
    {
        return Localizer.text("OBJECTIVE_DESTROY_NEW_FACTORY");
    }

    public void SetActive()
    {
        _isActive = true;
        _objectiveCircle.gameObject.SetActive(true);
        progressBase.gameObject.SetActive(true);
    }

    public bool IsActive()
    {
        return _isActive;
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
    }

    public void DebugFinish()
    {
        _finishedConfirmed = true;
        // Stops spawning and reports completion with false; no bomb or explosion is produced.
        _spawner.setActive(false);
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow()
    {
        return true;
    }

    public int GetObjectiveExp()
    {
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange()
    {
        return _objectiveCircle.Radius - 1;
    }

    public Vector3 GetCapturePosition()
    {
        return _objectiveCircle.transform.position;
    }

    private void OnDisable()
    {
        // Detaching keeps a disabled objective from instantiating the bomb when a pending load
        // finishes.
        if (AsyncResourceRequest != null)
        {
            AsyncResourceRequest.completed -= BombAsyncRequestCompleted;
            AsyncResourceRequest = null;
        }
    }
}
