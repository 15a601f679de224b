/*
 * Runs a defend objective. Awake and Start lock the targets down: bars hidden, attack priorities
 * zeroed, god mode on, health scaled and defendTime possibly shortened. Once SetActive is called
 * and the player activates the ObjectiveCircle, Update unlocks the targets, starts the enemy
 * spawner and accumulates time until defendTime is reached. Each frame it also shows destruction
 * effects and reports failure once to MissionController when too few targets survive. On success,
 * finishDefending stops spawning and objectiveCompleted handles the UI, animations, audio and
 * completion report.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;


public class ObjectiveDefendTarget : MonoBehaviour, IObjectiveHandler
{
    /// <summary>
    /// Seconds of defending required; Start may shorten it by the faster-objective skill, and both
    /// GetProgress and the fill bar divide by it.
    /// </summary>
    public float defendTime;
    /// <summary>
    /// When true, losing any single target fails the objective; when false, only losing every
    /// target does.
    /// </summary>
    public bool needToProtectAllTargets;

    public Image timerProgressFill;
    public Image progressBase;
    public Image[] healthBase;

    public string objectiveNameText;
    public string defendText;
    public string defendingText;

    public int objectiveExp;
    public AnimationCurve expCurve;

    [Space]
    [Header("Audio Settings")]
    public AudioSource ObjectiveCompletedAudioSourceToPlay;
    public AudioSource ObjectiveDefendingAudioLoop;
    public bool PlayExplosionSoundOnTargetDestoy;
    public bool AudioLoopsChangeOnDefendFinish;
    /// <summary>
    /// Set when the defending loop is played, so UpdateAudio starts it once and AudioLoopsChange
    /// stops it only if it actually started.
    /// </summary>
    private bool ObjectiveDefendingAudioHasStarted;

    [Space]
    protected float _currentDefendTime;
    protected bool _isDefendTimerOn;
    private Color _indicatorColor;

    [SerializeField]
    protected HealthHandler[] _healthHandler;

    [SerializeField]
    protected AttackTarget[] _attackTarget;
    /// <summary>
    /// Each AttackTarget's configured priority, saved in Awake while the live value is zeroed and
    /// restored by index when the defend timer starts.
    /// </summary>
    private int[] _attackTargetDefaultPriority;

    [Header("Effects")]
    [SerializeField]
    private ParticleSystem[] _explosionEffect;

    [SerializeField]
    private GameObject[] _destroyedEffect;


    protected EnemySpawner _spawner;
    private bool _failed;
    /// <summary>
    /// Latches the defend-finish branch in Update so the audio switch and finishDefending run once.
    /// </summary>
    protected bool _finishedDefending;
    private bool _isActive;

    protected ObjectiveCircle _objectiveCircle;
    protected IngameTextHandler _ingameText;

    private string _textDefending;
    private Hashtable _scaleArgs;

    /// <summary>
    /// Scales time added per frame: at 1 a defendTime of 30 takes 30 seconds, at 2 it takes 15.
    /// </summary>
    protected float _defendTimeMultiplier = 1f;

    private void Awake()
    {
        _ingameText = GetComponent<IngameTextHandler>();

        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        _objectiveCircle.gameObject.SetActive(false);
        
        _spawner = GetComponent<EnemySpawner>();
        _spawner.setActive(false);

        _textDefending = Localizer.text(defendingText);

        // Reused by hideProgress to collapse bars to zero local height over half a second with a
        // back-ease.
        _scaleArgs = new Hashtable
        {
            { "easeType", iTween.EaseType.easeInBack },
            { "y", 0f },
            { "time", 0.5f },
            { "islocal", true },
        };

        for (int i = 0; i < healthBase.Length; i++)
        {
            healthBase[i].gameObject.SetActive(false);
        }

        // block attacking
        _attackTargetDefaultPriority = new int[_attackTarget.Length];
        // Zero priority keeps enemies from choosing these targets until the defense starts;
        // originals are stored first so Update can restore them.
        for (var i = 0; i < _attackTarget.Length; i++)
        {
            _attackTargetDefaultPriority[i] = _attackTarget[i].defaultPriority;
            _attackTarget[i].defaultPriority = 0;
        }

        timerProgressFill.fillAmount = 0f;
        progressBase.gameObject.SetActive(false);
    }

    private void Start()
    {
        // Targets start invulnerable until the defend timer starts, and their max health is raised
        // by the difficulty's damage multiplier.
        foreach (var handler in _healthHandler)
        {
            handler.setGodMode(true);
            handler.increaseMaxHealth(GameData.Instance.getDamageDifficultyMultiplier());
        }

        {
            // apply bonus from skills
            PioneerSkills pioneerSkills = GameData.Instance.getSkills();
            if (!pioneerSkills.PassiveFasterObjectiveCompletion.IsLocked())
            {
                // The skill value is a percentage: 25 gives 0.25, so a defendTime of 60 becomes 60
                // * 0.75 = 45; non-positive values leave it unchanged.
                float multiplier = ((float)GameData.Instance.getSkillValue(pioneerSkills.PassiveFasterObjectiveCompletion.Id)) / 100f;
                if (multiplier > 0)
                {
                    defendTime *= 1 - multiplier;
                }
            }
        }
    }

    public virtual bool isDefendPhaseFinished()
    {
        // IsFinished delegates here, so subclasses overriding either method change when completion
        // is detected.
        return _currentDefendTime >= defendTime;
    }
    
    public virtual bool IsFinished()
    {
        return isDefendPhaseFinished();
    }

    protected int getNumberOfAliveDefendTargets()
    {
        var aliveTargetCount = 0;
        for (int i = 0; i < _healthHandler.Length; i++)
        {
            // Destroyed (null) handlers are counted as lost, the same as dead ones.
            if (_healthHandler[i] && !_healthHandler[i].isDead())
            {
                aliveTargetCount++;
            }
        }
        return aliveTargetCount;
    }

    public bool isFailed()
    {
        var numberOfAliveTargets = getNumberOfAliveDefendTargets();

        // With 3 targets and one dead: requiring all gives 2 < 3, failed; otherwise 2 is not 0,
        // not failed.
        return needToProtectAllTargets
                ? numberOfAliveTargets < _healthHandler.Length
                : numberOfAliveTargets == 0;
    }

    public bool IsTargetedByEnemies()
    {
        // True only from the moment the defend timer starts until success or failure; UpdateAudio
        // uses it to start the defending loop.
        return _isDefendTimerOn && !IsFinished() && !isFailed();
    }

    public virtual float GetProgress()
    {
        // Not clamped, so it can slightly exceed 1 on the frame the phase finishes.
        return _currentDefendTime / defendTime;
    }

    protected IEnumerator hideProgress(bool hideHealthBars, bool hideStatusBar)
    {
        // The 1.5 second wait keeps the completion text and colour visible before the bars shrink.
        yield return new WaitForSeconds(1.5f);

        if (hideHealthBars)
        {

            for (int i = 0; i < healthBase.Length; i++)
            {
                iTween.ScaleTo(healthBase[i].gameObject, _scaleArgs);
            }
        }

        if (hideStatusBar)
        {
            iTween.ScaleTo(progressBase.gameObject, _scaleArgs);
            _ingameText.hideText();
        }

    }

    // check if the defend targets are destroyed and spawn explostion graphic
    private void updateDefendTargetsDestroyState()
    {
        // Effect arrays are indexed in step with _healthHandler; the activeSelf check on the
        // destroyed model makes the effects and sound fire once per target.
        for (int i = 0; i < _healthHandler.Length; i++)
        {
            if (_healthHandler[i] && _healthHandler[i].isDead())
            {
                if (!_destroyedEffect[i].activeSelf)
                {

                    // activate destroyed model
                    _destroyedEffect[i].transform.position = _healthHandler[i].transform.position;
                    _destroyedEffect[i].gameObject.SetActive(true);

                    // Spawn shard destroy particle
                    _explosionEffect[i].transform.position = _healthHandler[i].transform.position;
                    _explosionEffect[i].gameObject.SetActive(true);

                    if (PlayExplosionSoundOnTargetDestoy)
                    {
                        AudioManager.Instance.playSound(SoundIds.SOUND_EXPLOSION);
                    }
                }
            }
        }
    }

    protected void objectiveCompleted()
    {
        // Shrinks the capture circle, colours the timer bar as completed and schedules both health
        // and status bars to shrink.
        _objectiveCircle.Shrink(0f);
        _ingameText.showText(Localizer.Instance.getLocalizedText("OBJECTIVE_COMPLETE"), 2f);
        timerProgressFill.color = ListConfig<ColorSpecs, ColorIds>.getSpecs(ColorIds.COLOR_COMPLETED).color;

        StartCoroutine(hideProgress(true, true));

        Animator[] animators = GetComponentsInChildren<Animator>();

        if (animators.Length > 0)
        {
            for (var i = 0; i < animators.Length; i++)
            {
                // Random speeds between 0.5 and 1.2 keep child animations from playing in
                // lockstep.
                animators[i].speed = UnityEngine.Random.RandomRange(0.5f, 1.2f);
                animators[i].SetBool("isCompleted", true);
            }
        }

        // When the audio switch is not tied to the defend finish it happens here, so in the normal
        // path exactly one site switches the audio.
        if (!AudioLoopsChangeOnDefendFinish)
        {
            AudioLoopsChange();
        }

        MissionController.Instance.ObjectiveCompleted(this, true);

    }

    public virtual void finishDefending()
    {
        // Zeroing priorities again stops enemies targeting the objective after success.
        for (var i = 0; i < _attackTarget.Length; i++)
        {
            _attackTarget[i].defaultPriority = 0;
        }

        _spawner.setActive(false);

        objectiveCompleted();
    }

    public virtual void Update()
    {

        // Runs even when inactive or finished, so targets destroyed later still get their
        // destroyed model.
        updateDefendTargetsDestroyState();

        if (_isActive && !IsFinished())
        {
            if (isFailed())
            {
                // Failure is reported once, and only while the player's HealthHandler is alive; if
                // the player is dead the check repeats on later frames.
                if (!_failed && !LevelController.Instance.player.GetComponent<HealthHandler>().isDead())
                {
                    _failed = true;
                    _ingameText.showText(Localizer.Instance.getLocalizedText("OBJECTIVE_FAILED"), 2f);
                    MissionController.Instance.ObjectiveFailed(this);
                }
            }
            else
            {
                // On the first frame the circle reports activation, targets are unlocked, the
                // defend text is shown and spawning starts; _healthHandler is indexed by the
                // attack target index, so both arrays are paired by position.
                if (!_isDefendTimerOn && _objectiveCircle.isActivated())
                {
                    _isDefendTimerOn = true;

                    // allow attacking
                    for (var i = 0; i < _attackTarget.Length; i++)
                    {
                        _attackTarget[i].defaultPriority = _attackTargetDefaultPriority[i];
                        _healthHandler[i].setGodMode(false);
                    }

                    _ingameText.showText(Localizer.text(defendText), 0f);
                    _spawner.setActive(true);
                }

                if (_isDefendTimerOn)
                {
                    _ingameText.setText(_textDefending);
                    // At 60 fps with multiplier 1, each frame adds about 0.0167 seconds.
                    _currentDefendTime += Time.deltaTime * _defendTimeMultiplier;
                    timerProgressFill.fillAmount = _currentDefendTime / defendTime;
                }

                // Checked on the same frame time is added, so completion happens on the frame the
                // threshold is crossed.
                if (isDefendPhaseFinished() && !_finishedDefending)
                {
                    _finishedDefending = true;

                    if (AudioLoopsChangeOnDefendFinish)
                    {
                        AudioLoopsChange();
                    }

                    finishDefending();
                }
            }
        }

        UpdateAudio();

    }

    #region IObjectiveHandler

    public string GetName()
    {
        return objectiveNameText;
    }

    public string GetLocalizedName()
    {
        return Localizer.text(objectiveNameText);
    }

    /// <summary>
    /// Update does nothing until this sets _isActive; it also reveals the circle, health bars,
    /// progress bar and objective name.
    /// </summary>
    public void SetActive()
    {
        _isActive = true;
        _objectiveCircle.gameObject.SetActive(true);
        for (int i = 0; i < healthBase.Length; i++)
        {
            healthBase[i].gameObject.SetActive(true);
        }
        progressBase.gameObject.SetActive(true);
        _ingameText.showText(Localizer.text(objectiveNameText), 0f);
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

    public virtual void DebugFinish()
    {
        // With time set to full, IsFinished is true, so Update skips its branch and
        // finishDefending is not called from there; completion is reported with false.
        _isDefendTimerOn = true;
        _currentDefendTime = defendTime;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow()
    {
        return true;
    }

    public int GetObjectiveExp()
    {
        // Base exp plus the curve at the player level, rounded: 100 plus a curve value of 12.4
        // gives 112.
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange()
    {
        // One unit smaller than the circle radius.
        return _objectiveCircle.Radius - 1;
    }

    public Vector3 GetCapturePosition()
    {
        return _objectiveCircle.transform.position;
    }
    #endregion


    private void UpdateAudio()
    {
        if (IsActive() && IsTargetedByEnemies())
        {

            // A missing loop source is allowed; the flag prevents Play restarting the loop every
            // frame.
            if (ObjectiveDefendingAudioLoop != null && !ObjectiveDefendingAudioHasStarted)
            {
                ObjectiveDefendingAudioLoop.Play();
                ObjectiveDefendingAudioHasStarted = true;
            }

        }

    }

    private void AudioLoopsChange()
    {
        // Only a loop that was started is stopped; the completion sound plays if one is assigned.
        if (ObjectiveDefendingAudioLoop != null && ObjectiveDefendingAudioHasStarted)
        {
            ObjectiveDefendingAudioLoop.Stop();
        }
        if (ObjectiveCompletedAudioSourceToPlay != null)
        {
            ObjectiveCompletedAudioSourceToPlay.Play();
        }
    }
}
