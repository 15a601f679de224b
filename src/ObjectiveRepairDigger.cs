/*
 * Runs a timed hold-area objective. After SetActive, time spent inside the child ObjectiveCircle
 * builds toward a capture time shortened by the faster-completion skill. The attached EnemySpawner
 * runs while the player holds the area and stops when they leave. Progress is the ratio of
 * accumulated time to the adjusted capture time, and the objective counts as finished when it
 * reaches 1. On the next Update, missionComplete runs once: it reports to MissionController,
 * raises onObjectiveCompleted and applies the configured completion changes to colliders,
 * particles, objects, animators and sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveRepairDigger : MonoBehaviour, IObjectiveHandler {
    public delegate void objCompletedDel();
    public event objCompletedDel onObjectiveCompleted;

    public bool decreaseProgressWhenLeavingCaptureArea = true;
    public int objectiveExp;
    public AnimationCurve expCurve;
    public float captureTimeSeconds;

    [Header("UI")]
    public Image questProgress;
    public Image progressBase;

    [Header("Models and animations")]
    public GameObject captureGameObject;

    public bool destroyAfterDelay;
    public Collider[] collidersDisabledOnComplete;
    public ParticleSystem[] particlesDisabledOnComplete;
    public GameObject[] objectsEnabledOnComplete;

    [Header("Missions texts")]
    public string ObjectiveName;
    public string captureText;
    public string capturingText;
    public AudioSource LoopedSoundAudioSource;
    public AudioSource CompleteSoundAudioSource;

    private float _activeTime;
    private float _captureTimeAdjusted;
    private EnemySpawner _spawner;
    private bool _finishedPlayed;
    private ObjectiveCircle _objectiveCircle;
    private bool _isActive;
    private Color _indicatorColor;
    private Hashtable _scaleArgs;
    private IngameTextHandler _ingameText;
    private string _textCapture;
    private string _textCapturing;

    private Animator[] animators;

    void Awake() {
        _captureTimeAdjusted = captureTimeSeconds;
        var skills = GameData.Instance.getSkills();
        var skillValue = 0f;
        // A skill value of 20 becomes 0.2, so a 10-second capture shrinks to 8 seconds. The
        // serialized captureTimeSeconds itself is left untouched.
        if (!skills.PassiveFasterObjectiveCompletion.IsLocked()) {
            skillValue = GameData.Instance.getSkillValue(skills.PassiveFasterObjectiveCompletion.Id, 0) / 100f;
        }

        if (skillValue > 0) {
            _captureTimeAdjusted = _captureTimeAdjusted * (1f - skillValue);
        }

        questProgress.fillAmount = 0;
        _spawner = GetComponent<EnemySpawner>();
        _spawner.setActive(false);
        _finishedPlayed = false;

        // These tween arguments are shared by the completion pop and hideProgress. hideProgress
        // rewrites "y" to 0, so any later use of them scales to zero.
        _scaleArgs = new Hashtable();
        _scaleArgs.Add("easeType", iTween.EaseType.spring);
        _scaleArgs.Add("y", 2f);
        _scaleArgs.Add("time", 0.5f);
        _scaleArgs.Add("islocal", true);

        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        _objectiveCircle.gameObject.SetActive(false);
        progressBase.gameObject.SetActive(false);
        _ingameText = GetComponent<IngameTextHandler>();
        _textCapture = Localizer.text(captureText);
        _textCapturing = Localizer.text(capturingText);
        // Until both tutorial gameplay flags are set, the capture prompt is replaced by the
        // generic enter-circle text.
        if (!(GameData.Instance.tutorialFirstGameplayCompleted && GameData.Instance.tutorialSecondGameplayCompleted)) {
            _textCapture = Localizer.text("OBJECTIVE_ENTER_CIRCLE");
        }

        if (captureGameObject) {
            animators = captureGameObject.GetComponentsInChildren<Animator>();
        }

    }

    IEnumerator hideProgress() {
        yield return new WaitForSeconds(1.5f);
        _scaleArgs["y"] = 0;
        iTween.ScaleTo(progressBase.gameObject, _scaleArgs);
        _ingameText.hideText();
    }

    void Update() {
        if (_isActive && !_finishedPlayed) {
            // Completion is handled one frame after the threshold is crossed. missionComplete sets
            // _finishedPlayed, so this branch never runs again.
            if (IsFinished()) {
                missionComplete();
            } else {
                if (_objectiveCircle.isActivated()) {

                    _activeTime += Time.deltaTime;
                    // On the frame that crosses the threshold, the spawner stops and the looping
                    // sound gives way to the completion sound.
                    if (IsFinished()) {
                        _spawner.setActive(false);
                        if(LoopedSoundAudioSource != null && LoopedSoundAudioSource.isPlaying) { 
                            LoopedSoundAudioSource.Stop();
                        }
                        if(CompleteSoundAudioSource != null) { 
                            CompleteSoundAudioSource.Play();
                        }
                    } else {
                        _spawner.setActive(true);
                    }
                    if(LoopedSoundAudioSource != null) { 

                        if(!LoopedSoundAudioSource.isPlaying)
                            LoopedSoundAudioSource.Play();
                        else if(LoopedSoundAudioSource.volume < 1f) { 
                            // The looping sound fades in at 0.3 volume per second, so going from
                            // 0.4 to 1 takes about 2 seconds.
                            LoopedSoundAudioSource.volume += (0.3f * Time.deltaTime);
                        }
                    }
                    _ingameText.setText(_textCapturing);
                } else {
                    _ingameText.setText(_textCapture);
                    _spawner.setActive(false);
                    // When this flag is off, progress holds its value while the player is outside.
                    if (decreaseProgressWhenLeavingCaptureArea) {
                        _activeTime -= Time.deltaTime;
                    }
                    // Progress is clamped at zero, and the looping sound fades out only while
                    // progress sits at zero, stopping once its volume runs out.
                    if (_activeTime < 0) {
                        _activeTime = 0;

                        if(LoopedSoundAudioSource != null) { 
                            if(LoopedSoundAudioSource.volume > 0)
                                LoopedSoundAudioSource.volume -= (0.3f * Time.deltaTime);
                            else
                                LoopedSoundAudioSource.Stop();
                        }
                    }
                }
                // Updated on every active, unfinished frame, inside or outside the circle.
                questProgress.fillAmount = GetProgress();
            }
        }


    }

    private void missionComplete() {
        _finishedPlayed = true;
        _ingameText.showText(Localizer.text("OBJECTIVE_COMPLETE"), 2f);
        questProgress.color = ListConfig<ColorSpecs, ColorIds>.getSpecs(ColorIds.COLOR_COMPLETED).color;
        // iTween ScaleFrom starts the bar at twice its local height and springs back to its
        // current scale.
        iTween.ScaleFrom(questProgress.gameObject, _scaleArgs);
        // After 1.5 seconds the bar collapses to zero height and the in-game text is hidden.
        StartCoroutine(hideProgress());
        _objectiveCircle.Shrink();
        MissionController.Instance.ObjectiveCompleted(this, true);
        if (onObjectiveCompleted != null) {
            onObjectiveCompleted();
        }

        disableColliders();
        disableParticles();
        enableObjects();
        playObjectsAnimations();
        tryToDestroyAfterDelay();
        if(LoopedSoundAudioSource != null) { 
            LoopedSoundAudioSource.Stop();
        }

    }

    private void enableObjects() {
        for (var i = 0; i < objectsEnabledOnComplete.Length; i++) {
            objectsEnabledOnComplete[i].SetActive(true);
        }
    }

    private void disableParticles() {
        for (var i = 0; i < particlesDisabledOnComplete.Length; i++) {
            particlesDisabledOnComplete[i].Stop();
        }
    }

    private void disableColliders() {
        for (var i = 0; i < collidersDisabledOnComplete.Length; i++) {
            collidersDisabledOnComplete[i].enabled = false;
        }
    }

    private void tryToDestroyAfterDelay() {
        // Runs only when the flag is set and captureGameObject is assigned; the object is
        // deactivated 3 seconds later.
        if (destroyAfterDelay && captureGameObject) {
            StartCoroutine(delayedDestroy());
        }
    }

    private void playObjectsAnimations() {
        // animators stays null when no captureGameObject was assigned at Awake.
        if (animators != null) {
            for (var i = 0; i < animators.Length; i++) {
                animators[i].SetBool("isCompleted", true);
            }
        }

    }

    IEnumerator delayedDestroy() {
        yield return new WaitForSeconds(3f);
        captureGameObject.SetActive(false);
    }

    public GameObject getGameObject() {
        return gameObject;
    }

    public string GetName() {
        return ObjectiveName;
    }

    public string GetLocalizedName() {
        return Localizer.text(ObjectiveName);
    }

    public void SetActive() {
        progressBase.gameObject.SetActive(true);
        _objectiveCircle.gameObject.SetActive(true);
        _isActive = true;
        _ingameText.showText(_textCapture);
    }

    public bool IsFinished() {
        // The threshold is inclusive: 6 of 6 seconds gives exactly 1 and counts as finished.
        return GetProgress() >= 1f;
    }

    public bool IsActive() {
        return _isActive;
    }

    public float GetProgress() {
        // The ratio is not capped, so it can exceed 1, for example after DebugFinish.
        return (_activeTime / _captureTimeAdjusted);
    }

    public bool IsTargetedByEnemies() {
        return false;
    }

    public bool HasSpawnPosition() {
        return true;
    }

    public Color GetColor() {
        return _indicatorColor;
    }

    public void SetColor(Color color) {
        _indicatorColor = color;
        _objectiveCircle.SetActiveColor(color);
    }

    public void DebugFinish() {
        // Setting the timer one second past the capture time makes IsFinished true. If the
        // objective is active, the next Update still runs missionComplete for its effects.
        _activeTime = _captureTimeAdjusted + 1;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow() {
        return true;
    }

    public int GetObjectiveExp() {
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange() {
        // Capture range is one unit smaller than the circle's radius.
        return _objectiveCircle.Radius - 1;
    }

    public Vector3 GetCapturePosition() {
        return _objectiveCircle.transform.position;
    }
}
