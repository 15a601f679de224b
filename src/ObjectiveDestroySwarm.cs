/*
 * Runs a nest objective in stages. After SetActive, a player entering the objective circle starts
 * the enemy spawner. Once the spawner reports all enemies killed, the circle switches state, and
 * standing in it fills a planting timer. Update drives everything each frame, with
 * _enemiesKilledConfirmed and _finishedConfirmed as one-way flags. When the timer fills, the bomb
 * prefab is loaded asynchronously and placed at a living player inside the circle, while a
 * coroutine later spawns an explosion, swaps the nest for its collapsed model, reports completion
 * to MissionController and hides the progress UI.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveDestroySwarm : MonoBehaviour, IObjectiveHandler
{
    public Image timerProgressFill;
    public Image progressBase;
    public GameObject nestPrefab;
    public GameObject nestColapsedPrefab;

    public float bombPlantingTime = 5f; // Should be constant in every level to show progress bar as soon as the quest is started
    public int objectiveExp;
    public AnimationCurve expCurve;

    private EnemySpawner _spawner;
    /// <summary>
    /// iTween argument table shared by the pop-in tween in Update and the collapse tween in
    /// hideProgress; hideProgress overwrites "y" with 0, so any tween using it afterwards scales to
    /// zero.
    /// </summary>
    private Hashtable _scaleArgs;

    private bool _isActive;

    private ObjectiveCircle _objectiveCircle;
    /// <summary>
    /// Set once, when the spawner reports all enemies killed; gates the planting phase so the
    /// pop-in tween and the timer reset run only once.
    /// </summary>
    private bool _enemiesKilledConfirmed;
    /// <summary>
    /// Set when planting finishes or by DebugFinish; it stops all of Update's objective logic and
    /// is what IsFinished reports.
    /// </summary>
    private bool _finishedConfirmed;

    /// <summary>
    /// Seconds of planting accumulated; it rises while the circle is activated and drains back
    /// toward 0 while it is not.
    /// </summary>
    private float _currentBombPlantingTime;

    private Color _indicatorColor;
    private IngameTextHandler _ingameText;

    private string _textPlant;
    private string _textPlanting;
    private string _textLureEnemies;
    private string _textKillEnemies;
    /// <summary>
    /// Pending bomb load, kept in a field so the completion handler and OnDisable can unsubscribe
    /// and clear it.
    /// </summary>
    private ResourceRequest AsyncResourceRequest;
    /// <summary>
    /// Captured when planting finishes, before the async load completes, so the bomb appears where
    /// the player stood at that moment.
    /// </summary>
    private Vector3 BombInstantiationPosition;

    void Awake()
    {
        timerProgressFill.fillAmount = 0;
        _spawner = GetComponent<EnemySpawner>();
        // The spawner stays off until a player activates the circle in Update.
        _spawner.setActive(false);

        _scaleArgs = new Hashtable
        {
            { "easeType", iTween.EaseType.easeOutElastic },
            { "y", 2f },
            { "time", .5f },
            {"islocal", true}

        };

        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        // The circle and progress bar stay hidden until SetActive.
        _objectiveCircle.gameObject.SetActive(false);
        progressBase.gameObject.SetActive(false);

        //Ingame text
        _ingameText = GetComponent<IngameTextHandler>();
        _textPlant = Localizer.text("OBJECTIVE_PLANT_BOMB");
        _textPlanting = Localizer.text("OBJECTIVE_PLANTING_BOMB");
        _textLureEnemies = Localizer.text("OBJECTIVE_LURE_ENEMIES");
        _textKillEnemies = Localizer.text("OBJECTIVE_KILL_ALL_ENEMIES");
        // Until both gameplay tutorials are completed, the lure and plant prompts are replaced
        // with the enter-circle prompt.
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

    public float GetProgress() {
        return _spawner.getProgress();
    }

    // Wait a moment, then hide the progress bar and the text
    private IEnumerator hideProgress()
    {
        yield return new WaitForSeconds(1.5f);

        _scaleArgs["y"] = 0;
        iTween.ScaleTo(progressBase.gameObject, _scaleArgs);

        _ingameText.hideText();
    }

    private GameObject findPlayerInTheCircle()
    {
        PlayerHealthHandler[] players;
        players = FindObjectsOfType<PlayerHealthHandler>();

        // Compares squared distances to avoid a square root: a radius of 4 gives a threshold of
        // 16, so a player 3 units away (9) counts.
        var startRadius = _objectiveCircle.Radius * _objectiveCircle.Radius;

        for (int i = 0; i < players.Length; i++)
        {
            // Dead players are skipped; the first living player in range, in FindObjectsOfType
            // order, is returned, or null if there is none.
            if (players[i].isDead()) continue;

            if ((players[i].gameObject.transform.position - transform.position).sqrMagnitude <= startRadius)
                return players[i].gameObject;
        }
        return null;
    }



    /// Check if the bomb should be planted/planting (if all the mobs have been killed and the player is present in the circle)
    void Update()
    {
        if (_isActive && !_finishedConfirmed)
        {
            // Each active frame starts with spawner progress on the bar; the branches below may
            // overwrite it in the same frame.
            timerProgressFill.fillAmount = GetProgress();

            if (_spawner.areAllEnemiesKilled() && !_enemiesKilledConfirmed)
            {
                _enemiesKilledConfirmed = true;
                _objectiveCircle.ChangeToCanBeDeactivate();
                // Can place the bomb now
                iTween.ScaleFrom(timerProgressFill.gameObject, _scaleArgs);
                // Reset so the planting bar starts empty.
                _currentBombPlantingTime = 0;
            }

            if (_objectiveCircle.isActivated()) {
                if (!_enemiesKilledConfirmed)
                {
                    // Entering the circle before the enemies are cleared is what turns the spawner
                    // on.
                    _ingameText.showText(_textKillEnemies, 0f);
                    _spawner.setActive(true);
                }
                else
                {
                    _ingameText.showText(_textPlanting, 0f);
                    // The fill is set before this frame's time is added, so it lags one frame;
                    // with bombPlantingTime 5 and 2.5 s accumulated it shows 0.5.
                    timerProgressFill.fillAmount = _currentBombPlantingTime / bombPlantingTime;
                    _currentBombPlantingTime += Time.deltaTime;
                    if (_currentBombPlantingTime >= bombPlantingTime)
                    {
                        // Setting this first ends Update's handling from the next frame, so the
                        // bomb load below starts only once.
                        _finishedConfirmed = true;
                        // We're done. Spawn the bomb. Make the range shrink.
                        _objectiveCircle.Shrink(0f);
                        StartCoroutine(delayedDestroyAnimation());

                        BombInstantiationPosition = findPlayerInTheCircle().transform.position;
                        
                        AsyncResourceRequest = Resources.LoadAsync("Prefabs/LevelPieces/Objectives/bomb");
                        // BombAsyncRequestCompleted instantiates the bomb when loading ends.
                        AsyncResourceRequest.completed += BombAsyncRequestCompleted;
                        _ingameText.setText(Localizer.text("OBJECTIVE_DETONATING"), true);
                    }
                }
            }
            else if (_enemiesKilledConfirmed)
            {
                _ingameText.showText(_textPlant, 0f);
                // Outside the circle the time drains at the rate it builds, clamped at 0, so
                // stepping out briefly loses some progress rather than all of it.
                _currentBombPlantingTime -= Time.deltaTime;
                _currentBombPlantingTime = Mathf.Max(_currentBombPlantingTime, 0f);
                timerProgressFill.fillAmount = _currentBombPlantingTime / bombPlantingTime;
            }
            else if (!_spawner.isActive())
            {
                // Before the enemies are cleared and while the spawner is still off, the player is
                // prompted to lure enemies.
                _ingameText.showText(_textLureEnemies, 0f);
            }
        }
    }

    public void BombAsyncRequestCompleted(AsyncOperation asyncOperation)
    {
        // The bomb is parented to the objective, then moved to the stored world position.
        GameObject Bomb = Instantiate(AsyncResourceRequest.asset, transform) as GameObject;
        Bomb.transform.position = BombInstantiationPosition;
        // Detached and cleared so OnDisable has nothing left to unsubscribe.
        AsyncResourceRequest.completed -= BombAsyncRequestCompleted;
        AsyncResourceRequest = null;
    }

    private IEnumerator delayedDestroyAnimation()
    {
        //Wait for the explosion...
        yield return new WaitForSeconds(1.5f);

        ResourceRequest explosionRequest = Resources.LoadAsync("Prefabs/Particles/ScaleableExplosion");
        // Waits for the explosion prefab to finish loading before placing it at the objective's
        // origin.
        yield return explosionRequest;

        GameObject fx = Instantiate(explosionRequest.asset, transform) as GameObject;
        fx.transform.localPosition = Vector3.zero;

        nestPrefab.SetActive(false);
        nestColapsedPrefab.SetActive(true);

        // Completion is reported about 1.5 s after planting plus load time, after the nest models
        // are swapped.
        MissionController.Instance.ObjectiveCompleted(this);
        _ingameText.showText(Localizer.Instance.getLocalizedText("OBJECTIVE_COMPLETE"), 0f);
        StartCoroutine(hideProgress());
    }

    public string GetName()
    {
        return "OBJECTIVE_DESTROY_NEST";
    }

    public string GetLocalizedName()
    {
        return Localizer.text("OBJECTIVE_DESTROY_NEST");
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

    /// <summary>
    /// Marks the objective finished, stops the spawner and reports completion with false, skipping
    /// the bomb, explosion and nest swap.
    /// </summary>
    public void DebugFinish()
    {
        _finishedConfirmed = true;
        _spawner.setActive(false);
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow()
    {
        return true;
    }

    public int GetObjectiveExp()
    {
        // Base XP plus the curve value at the player's level, rounded; e.g. 100 plus a curve value
        // of 12.6 gives 113.
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange()
    {
        return _objectiveCircle.Radius - 1f;
    }

    public Vector3 GetCapturePosition()
    {
        return _objectiveCircle.transform.position;
    }

    void OnDisable()
    {
        // If the object is disabled before the load finishes, the handler is detached so no bomb
        // is instantiated afterwards.
        if(AsyncResourceRequest != null)
        {
            AsyncResourceRequest.completed -= BombAsyncRequestCompleted;
            AsyncResourceRequest = null;
        }
    }
}
