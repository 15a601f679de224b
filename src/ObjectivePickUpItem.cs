/*
 * Runs a hold-to-collect objective. After the mission flow calls SetActive, each frame the player
 * stands inside the child ObjectiveCircle adds elapsed time toward collectTime, and time spent
 * outside drains it back toward zero. Reaching the threshold hides the pickup, shrinks the circle,
 * plays effects and marks the item collected. Completion is reported to MissionController only
 * once the combined progress reaches 1, averaged with any objectives added through LinkObjective.
 * Awake must run before any other call, since it builds the linked list, caches the circle and
 * text handler, and shortens collectTime by the faster-completion skill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivePickUpItem : MonoBehaviour, IObjectiveHandler {
    public bool disableColliderWhenCompleted = true;
    public bool spawnCoins = true;
    public GameObject progressBar;
    public Image progressFill;
    public float collectTime;
    public GameObject pickupObject;
    public GameObject warpEffect;
    public string nameText;
    public string progressText;
    public string displayText;
    public int objectiveExp;
    public AnimationCurve expCurve;
    public AudioSource ObjectiveCompletedAudioSourceToPlay;

    private Color indicatorColor;
    private bool _collected;
    protected bool _finished;
    private float _currentCollectTime;
    protected bool _isActive;
    protected ObjectiveCircle _objectiveCircle;
    private IngameTextHandler _ingameText;
    private string _textProgress;
    private string _textDisplay;
    private List<IObjectiveHandler> _linkedObjectives;

    protected virtual void Awake() {
        _linkedObjectives = new List<IObjectiveHandler>();
        _finished = false;
        _collected = false;
        progressBar.SetActive(false);
        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        _isActive = false;
        var skills = GameData.Instance.getSkills();
        var skillValue = 0f;
        // The skill value is a percentage turned into a fraction. A value of 25 gives 0.25, so a
        // collectTime of 10 seconds becomes 7.5. A locked skill leaves it at zero and the time
        // unchanged.
        if (!skills.PassiveFasterObjectiveCompletion.IsLocked()) {
            skillValue = GameData.Instance.getSkillValue(skills.PassiveFasterObjectiveCompletion.Id, 0) / 100f;
        }

        if (skillValue > 0) {
            collectTime = collectTime * (1f - skillValue);
        }

        _objectiveCircle.gameObject.SetActive(false);
        if (pickupObject != null) {
            pickupObject.SetActive(false);
        }
        _ingameText = GetComponent<IngameTextHandler>();
        _textProgress = Localizer.text(progressText);
        _textDisplay = Localizer.text(displayText);
        // Until both tutorial gameplay flags are set, the idle prompt is replaced by the generic
        // enter-circle text.
        if (!(GameData.Instance.tutorialFirstGameplayCompleted && GameData.Instance.tutorialSecondGameplayCompleted)) {
            _textDisplay = Localizer.text("OBJECTIVE_ENTER_CIRCLE");
        }
    }

    protected virtual void Update() {
        if (_isActive && !_collected) {
            if (_objectiveCircle.isActivated()) {
                _currentCollectTime += Time.deltaTime;
                _ingameText.showText(_textProgress);
                progressBar.SetActive(true);
                // Passing false makes the bar show only this object's own timer, not the average
                // with linked objectives.
                progressFill.fillAmount = GetProgress(false);
                // The comparison is strict, so the timer must pass collectTime, not just equal it.
                if (_currentCollectTime > collectTime) {
                    if (warpEffect != null) {
                        Instantiate(warpEffect, transform);
                    }
                    if (pickupObject != null) {
                        pickupObject.SetActive(false);
                    }
                    progressBar.SetActive(false);
                    _ingameText.showText(Localizer.text("OBJECTIVE_COMPLETE"), 2f);
                    _objectiveCircle.Shrink(0);
                    // Once set, the collection branch above stops running, and this object's own
                    // share of GetProgress is fixed at 1.
                    _collected = true;
                    if (disableColliderWhenCompleted) {
                        GetComponent<Collider>().enabled = false;
                    }

                    var animator = GetComponentInChildren<Animator>();
                    if (animator) {
                        animator.SetBool("isCompleted", true);
                    }
                }
            } else {
                _ingameText.showText(_textDisplay);
                if (_currentCollectTime > 0) {
                    // Progress drains at the same rate it builds and is clamped at zero.
                    _currentCollectTime -= Time.deltaTime;
                    _currentCollectTime = Mathf.Max(_currentCollectTime, 0);
                    progressFill.fillAmount = GetProgress(false);
                }
            }
        }

        // Collecting alone does not finish the objective when others are linked. With two linked
        // objectives at 0.5 and 1, progress is (1+0.5+1)/3 ≈ 0.83, so this waits until every
        // linked one reports 1. _finished makes sure the report is sent only once.
        if (_collected && !this._finished && (GetProgress() >= 1f)) {
            _finished = true;
            MissionController.Instance.ObjectiveCompleted(this, spawnCoins);
            if (ObjectiveCompletedAudioSourceToPlay != null) {
                ObjectiveCompletedAudioSourceToPlay.Play();
            }
        }
    }

    public string GetName() {
        return nameText;
    }

    public string GetLocalizedName() {
        return Localizer.text(nameText);
    }

    public virtual void SetActive() {
        _objectiveCircle.gameObject.SetActive(true);
        if (pickupObject != null) {
            pickupObject.SetActive(true);
        }

        _isActive = true;
    }

    public bool IsFinished() {
        return _finished;
    }

    public bool IsActive() {
        return _isActive;
    }

    public float GetProgress() {
        return GetProgress(true);
    }

    public float GetProgress(bool includeLinkedObjectives) {
        // Own progress is the timer ratio capped at 1; 3 of 6 seconds gives 0.5.
        var progress = !_collected ? Mathf.Min(_currentCollectTime / collectTime, 1) : 1;

        if (includeLinkedObjectives && _linkedObjectives.Count > 0) {
            for (var i = 0; i < _linkedObjectives.Count; i++) {
                progress += _linkedObjectives[i].GetProgress();
            }
            // This object counts as one entry in the average, alongside each linked objective.
            progress /= (_linkedObjectives.Count + 1);
        }
        return progress;
    }

    public bool IsTargetedByEnemies() {
        return false;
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

    public void DebugFinish() {
        _collected = true;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow() {
        return true;
    }

    public int GetObjectiveExp() {
        // Experience is the fixed base plus the curve value at the player's level, rounded to an
        // int.
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange() {
        // Capture range is one unit smaller than the circle's radius.
        return _objectiveCircle.Radius - 1;
    }

    public Vector3 GetCapturePosition() {
        // Returns the first linked objective, in link order, that is still below 1, so the
        // indicator points at unfinished work before it points back to this circle.
        for (var i = 0; i < _linkedObjectives.Count; i++) {
            if (_linkedObjectives[i].GetProgress() < 1) {
                return _linkedObjectives[i].GetCapturePosition();
            }
        }
        return _objectiveCircle.transform.position;
    }
	public void LinkObjective(IObjectiveHandler objective) {
        // Duplicates are ignored so that no objective is counted twice in the progress average.
        if (_linkedObjectives.Contains(objective)) {
            return;
        }

        _linkedObjectives.Add(objective);
    }
}
