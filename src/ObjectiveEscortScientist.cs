/*
 * Runs an escort objective in which the scientist must be brought to the player's beacon. Until
 * SetActive starts the objective, the scientist is invulnerable, its enemy spawner is off and
 * attackers give it zero priority. Once started, Update watches the objective circle. While the
 * player is inside, enemies spawn, the scientist becomes damageable and chases the beacon; leaving
 * the circle stops spawning and chasing. Reaching the beacon completes the objective and the
 * scientist's death fails it. Each outcome runs only once, guarded by finishedPlay, and is
 * reported to MissionController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ObjectiveEscortScientist : MonoBehaviour, IObjectiveHandler {

    //Public
    public HealthHandler ScientistHealthHandler;
    public Image HealthBase;
    public string NameText;
    public string DisplayText;
    public string ProgressText;
    public int ObjectiveExp;
    public AnimationCurve ExpCurve;
    /// <summary>
    /// God-mode value applied only after the player first enters the circle; before that the
    /// scientist is invulnerable regardless of this setting.
    /// </summary>
    public bool godMode;
    public GameObject completeEffect;

    [Header("Death")]
    public ParticleSystem deathBloodPuddle;
    public ParticleSystem deathBloodEffect;
    public Transform head;
    public Transform bodyPosition;

    [Header("UI")]
    public Image questProgress;
    public Image progressBase;

    private Color indicatorColor;
    /// <summary>
    /// Set by whichever outcome runs first, so completion and failure are each handled at most once
    /// and Update stops its checks.
    /// </summary>
    private bool finishedPlay = false;
    /// <summary>
    /// iTween argument table built in Awake; hideProgress overwrites its "y" entry with 0, so any
    /// later use of the table scales to zero height.
    /// </summary>
    private Hashtable scaleArgs;
    private string textDefending;

    //Private
    private GameObject _playerGameObject;
    private GameObject _beaconGameObject;
    private AttackTarget _attackTargetHandler;
    private ObjectiveCircle _objectiveCircle;
    private TargetChaseHandler _targetChaseHandler;
    private IngameTextHandler _ingameText;
    private EnemySpawner _spawner;
    /// <summary>
    /// Set only by completion or DebugFinish; a failure leaves it false.
    /// </summary>
    private bool _finished;
    /// <summary>
    /// True while the player stands in the circle, unlike _isObjectiveStarted, which stays true
    /// from SetActive on.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Captured in SetActive and used as the reference distance in GetProgress.
    /// </summary>
    private Vector3 startPosition;
    private bool _isObjectiveStarted = false;
    float progress;

    private Collider[] _allColliders;
    private Collider mainCollider;

    private void Awake() {
        // Includes the root's own collider. The loop below disables all of them, then the root
        // collider is re-enabled, so it is the only active collider until setAsRagdoll swaps this
        // around.
        _allColliders = GetComponentsInChildren<Collider>();
        _playerGameObject = LevelController.Instance.player;
        _beaconGameObject = LevelController.Instance.playerBeacon.gameObject;
        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        _ingameText = GetComponent<IngameTextHandler>();
        _attackTargetHandler = GetComponent<AttackTarget>();
        _targetChaseHandler = GetComponent<TargetChaseHandler>();
        _spawner = GetComponent<EnemySpawner>();
        _spawner.setActive(false);

        SetGodMode();
        disableProgressBar();

        // Raises the scientist's maximum health by the difficulty multiplier.
        ScientistHealthHandler.increaseMaxHealth(GameData.Instance.getDamageDifficultyMultiplier());

        HealthBase.gameObject.SetActive(false);
        _objectiveCircle.gameObject.SetActive(false);
        _objectiveCircle.gameObject.SetActive(false);

        // Scales to a local y of 2 over half a second with an ease-in-out-back curve.
        scaleArgs = new Hashtable() {
            {"easeType",  iTween.EaseType.easeInOutBack },
            {"y", 2f },
            {"time", 0.5f },
            {"islocal", true}
        };
        textDefending = Localizer.text("OBJECTIVE_DEFENDING");

        foreach (Collider cop in _allColliders) {
            cop.enabled = false;
        }
        mainCollider = GetComponent<Collider>();
        mainCollider.enabled = true;
    }
    private void Update() {
        // Runs only between SetActive and the first outcome. In the checks below, failure is
        // tested before completion, so if both hold in the same frame failMission sets
        // finishedPlay and completeMission does nothing.
        if (_isObjectiveStarted && !IsFinished() && !finishedPlay) {
            // The bar fills as distance is covered: starting 20 units from the beacon and now 5
            // away gives GetProgress 0.25 and a fill of 0.75.
            this.questProgress.fillAmount = 1f - GetProgress();
            this.progress = GetProgress();

            //Activate
            if (!_isActive && _objectiveCircle.isActivated())
                playerInCircle();

            // Deactivate
            if (_isActive && !_objectiveCircle.isActivated())
                playerOutsideCircle();

            //Fail mission
            if (isFailed())
                failMission();

            //Objective Complete
            if (_isActive && _targetChaseHandler.hasReachedTarget())
                completeMission();
        }
    }

    /// <summary>
    /// Empties the fill and hides both bar images; used in Awake and after an outcome.
    /// </summary>
    private void disableProgressBar() {
        this.questProgress.fillAmount = 0f;
        this.progressBase.gameObject.SetActive(false);
        this.questProgress.gameObject.SetActive(false);
    }

    private void enableProgressBar() {
        this.progressBase.gameObject.SetActive(true);
        this.questProgress.gameObject.SetActive(true);
    }

    /// <summary>
    /// Makes the scientist invulnerable and gives it zero priority for attackers;
    /// SetNormalHealthMode reverses both.
    /// </summary>
    private void SetGodMode() {
        ScientistHealthHandler.setGodMode(true);
        _attackTargetHandler.defaultPriority = 0;
    }

    /// <summary>
    /// After 1.5 seconds, hides the bar and shrinks the health base to y 0. Because scaleArgs now
    /// holds y 0, ScaleFrom grows questProgress from zero height back to its current scale,
    /// recoloured with the completed colour.
    /// </summary>
    IEnumerator hideProgress() {
        yield return new WaitForSeconds(1.5f);
        disableProgressBar();
        scaleArgs["y"] = 0;
        iTween.ScaleTo(HealthBase.gameObject, scaleArgs);

        _ingameText.hideText();
        questProgress.color = ListConfig<ColorSpecs, ColorIds>.getSpecs(ColorIds.COLOR_COMPLETED).color;
        iTween.ScaleFrom(questProgress.gameObject, scaleArgs);
    }

    private void completeMission() {
        if (!finishedPlay) {
            _spawner.setActive(false);

            StartCoroutine(hideProgress());
            _objectiveCircle.Shrink(0);
            _ingameText.showText(Localizer.text("OBJECTIVE_COMPLETE"), 2f);
            // Set before ObjectiveCompleted is called, so IsFinished already reports true by then.
            _finished = true;
            _targetChaseHandler.setTarget(null);
            finishedPlay = true;

            effect();
            MissionController.Instance.ObjectiveCompleted(this, true);
        }
    }

    /// <summary>
    /// Spawns the completion effect at the scientist's position, then deactivates this whole
    /// object, which also stops its Update.
    /// </summary>
    private void effect() {
        GameObject effect = Instantiate(completeEffect);
        effect.transform.position = this.transform.position;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts spawning, shows the progress text, makes the scientist damageable and sends it toward
    /// the beacon.
    /// </summary>
    private void playerInCircle() {
        _spawner.setActive(true);

        _ingameText.showText(Localizer.text(ProgressText));
        _isActive = true;
        SetNormalHealthMode();
        _targetChaseHandler.setTarget(_beaconGameObject);
    }

    /// <summary>
    /// Stops spawning and chasing; the health mode stays normal, so leaving the circle does not
    /// restore invulnerability.
    /// </summary>
    private void playerOutsideCircle() {
        _spawner.setActive(false);
        _isActive = false;
        _ingameText.showText(Localizer.text(DisplayText));
        _targetChaseHandler.setTarget(null);
    }

    /// <summary>
    /// Rechecks failure together with finishedPlay, so a death after completion, or a second call,
    /// changes nothing.
    /// </summary>
    private void failMission() {
        if (isFailed() && !finishedPlay) {
            _ingameText.showText(Localizer.Instance.getLocalizedText("OBJECTIVE_FAILED"), 2f);
            setAsRagdoll();
            _spawner.setActive(false);
            finishedPlay = true;

            StartCoroutine(hideProgress());

            MissionController.Instance.ObjectiveFailed(this);
        }
    }

    /// <summary>
    /// Stops chasing, enables every child collider and gives each an upward velocity of 2, then
    /// disables the main collider and the animator and makes the root body kinematic. Each object
    /// with a collider needs a Rigidbody, because the GetComponent result is used directly.
    /// </summary>
    public void setAsRagdoll() {
        _targetChaseHandler.enabled = false;

        foreach (Collider cop in _allColliders) {
            cop.gameObject.GetComponent<Rigidbody>().velocity = Vector3.up * 2;
            cop.enabled = true;
        }
        mainCollider.enabled = false;

        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Animator>().enabled = false;

        if (GameData.Instance.GetPlayerBloodVisible()) {
            StartCoroutine(ShowBlood());
        }
    }

    /// <summary>
    /// Waits 1.5 seconds of real time, so the delay ignores time scale. It then places the blood
    /// effect at the head and restarts the puddle at the body's x and z on ground level y 0.
    /// </summary>
    IEnumerator ShowBlood() {
        yield return new WaitForSecondsRealtime(1.5f);
        deathBloodEffect.gameObject.SetActive(true);
        deathBloodEffect.transform.position = head.position;

        deathBloodPuddle.time = 0;
        deathBloodPuddle.gameObject.SetActive(true);
        deathBloodPuddle.transform.position = new Vector3(bodyPosition.transform.position.x, 0, bodyPosition.transform.position.z);
    }

    /// <summary>
    /// Attack priority 2000 and the inspector's godMode take effect once the player has entered the
    /// circle.
    /// </summary>
    private void SetNormalHealthMode() {
        _attackTargetHandler.defaultPriority = 2000;
        ScientistHealthHandler.setGodMode(godMode);
    }

    //Public
    public bool IsFinished() {
        return _finished;
    }

    public bool isFailed() {
        // With no health handler assigned, the objective can never fail.
        if (!ScientistHealthHandler)
            return false;
        return ScientistHealthHandler.isDead();
    }

    /// <summary>
    /// Enemies target the scientist only while the player is in the circle and neither outcome has
    /// happened.
    /// </summary>
    public bool IsTargetedByEnemies() {
        return _isActive && !IsFinished() && !isFailed();
    }

    /// <summary>
    /// Ratio of the current beacon distance to the starting one. It is 1 at the start and 0 at the
    /// beacon, and it rises above 1 if the scientist moves farther away. It is meaningful only
    /// after SetActive has recorded startPosition.
    /// </summary>
    public float GetProgress() {
        float distanceBetweenBeaconAndScientist = Vector3.Distance(_beaconGameObject.transform.position, this.transform.position);
        float distanceAtStart = Vector3.Distance(_beaconGameObject.transform.position, startPosition);
        return distanceBetweenBeaconAndScientist / distanceAtStart;
    }

    public string GetName() {
        return NameText;
    }

    public string GetLocalizedName() {
        return Localizer.text(NameText);
    }

    /// <summary>
    /// Starts the objective: shows the health base and circle, records the start position and shows
    /// the display text with a duration of 0.
    /// </summary>
    public void SetActive() {
        HealthBase.gameObject.SetActive(true);
        _isObjectiveStarted = true;
        startPosition = this.gameObject.transform.position;

        _objectiveCircle.gameObject.SetActive(true);

        _ingameText.showText(Localizer.text(DisplayText), 0f);
    }

    public bool IsActive() {
        return _isObjectiveStarted;
    }

    public bool HasSpawnPosition() {
        return true;
    }

    public Color GetColor() {
        return indicatorColor;
    }

    public void SetColor(Color color) {
        indicatorColor = color;
        _objectiveCircle.SetActiveColor(color);
    }

    /// <summary>
    /// Marks the objective finished and reports it with false, without touching the spawner, UI or
    /// finishedPlay; Update stops because IsFinished now returns true.
    /// </summary>
    public void DebugFinish() {
        _finished = true;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow() {
        return true;
    }

    public int GetObjectiveExp() {
        // Base experience plus the curve at the player's level, rounded: 100 plus a curve value of
        // 12.6 gives 113.
        return ObjectiveExp + Mathf.RoundToInt(ExpCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange() {
        // One unit inside the circle's radius, so a radius of 5 gives 4.
        return (_objectiveCircle.Radius - 1f);
    }

    public Vector3 GetCapturePosition() {
        return _objectiveCircle.transform.position;
    }
}
