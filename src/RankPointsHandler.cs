/*
 * Shows the player's rank level and progress toward the next level, optionally counting points up
 * over time with a looping sound. setRankPoints sets the level and target points. With a zero
 * duration the display jumps there at once; otherwise Update lerps the shown value toward the
 * target each frame. updateFillBarProgress carries points past a level threshold into the next
 * level and flags a level-up, so updateRankIcons plays the icon scale-in, particles and rank-up
 * popup. GameData supplies the thresholds, names and icon paths per level.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RankPointsHandler : MonoBehaviour
{
    public Text rankPointsAmountText;
    public Image rankPointsFillBar;

    public Text currentRankTitle;
    public Image currentRankIcon;
    public GameObject currentRankAchievedParticle;

    public GameObject RankUpPopup;

    public Image nextRankIcon;

    public Text rankPointsEarnedText;

    /// <summary>
    /// Not invoked for instant sets, because Update counts only while the target exceeds the
    /// current value.
    /// </summary>
    public Action CountingHasEndedAction;

    /// <summary>
    /// Starting, target and current points are relative to the current level; each level crossing
    /// subtracts the threshold from them.
    /// </summary>
    private float _startingRankPoints;
    private float _targetRankPoints;
    /// <summary>
    /// -1 means nothing has been set yet. Awake loads from GameData only in that case, so a
    /// setRankPoints call made before Awake is kept.
    /// </summary>
    private float _currentRankPoints = -1;
    private int _currentRankLevel;
    private bool _showLevelUpAnimation;
    /// <summary>
    /// Real-time start of the current fill segment. It is reset on each level crossing so the next
    /// level's bar animates from its own start.
    /// </summary>
    private float _fillAnimationStartingTime;
    private float _fillAnimationDuration;
    private string _currentRankIconPath;
    private string _nextRankIconPath;

    private AudioSource _countingSound;
    
    [HideInInspector]
    public bool canShowRankUpPopup = true;

    #region Unity methods

    private void Awake() 
    {
        if (_currentRankPoints < 0) 
        {
            UpdateRankPointsPanel();
        }
    }

    public void UpdateRankPointsPanel() 
    {   
        setRankPoints(GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints());
    }

    public void OnDisable() {
        if (_countingSound != null) {
            _countingSound.Stop();
        }
    }

    private void Update()
    {
        if (_targetRankPoints > _currentRankPoints)
        {
            // A gap under one point snaps to the target, so the count finishes and the end branch
            // below fires.
            if (_targetRankPoints - _currentRankPoints < 1f)
            {
                _currentRankPoints = _targetRankPoints;
            }
            else
            {
                var t = Mathf.Clamp((Time.unscaledTime - _fillAnimationStartingTime) / (_fillAnimationDuration), 0f, 1f);

                // Each segment lerps at most up to the next threshold. For example, at level 2
                // with 80 points, a target of 150 and a threshold of 100, the bar fills from 80 to
                // 100. Level 3 then starts at 0 with a target of 50, and a fresh segment runs from
                // 0 to 50.
                var maxSec = Mathf.Min(_targetRankPoints, GameData.Instance.getRankPointsToLevel(_currentRankLevel + 1));

                _currentRankPoints = Mathf.Lerp(_startingRankPoints, maxSec, t);
            }

            // This fires once, because afterwards the target no longer exceeds the current value.
            if (_currentRankPoints >= _targetRankPoints)
            {
                if (CountingHasEndedAction != null) 
                {
                    CountingHasEndedAction();
                }
                stopCountingSound();
            }
            updateRankPanel();
        }
    }
    #endregion

    /// <summary>
    /// Rolls points at or past the threshold into further levels, possibly several in one call.
    /// isMaxRank is taken from the level before any roll-over in this call.
    /// </summary>
    private void updateFillBarProgress()
    {
        var rankPointsToNextLevel = GameData.Instance.getRankPointsToLevel(_currentRankLevel + 1);

        var isMaxRank = _currentRankLevel >= GameData.Instance.getPlayerMaxRankLevel();

        while (_currentRankPoints >= rankPointsToNextLevel)
        {
            _currentRankLevel++;
            _currentRankPoints = _currentRankPoints - rankPointsToNextLevel;
            _startingRankPoints = _currentRankPoints;
            _targetRankPoints = _targetRankPoints - rankPointsToNextLevel;
            _fillAnimationStartingTime = Time.unscaledTime;
            
            _showLevelUpAnimation = true;
            rankPointsToNextLevel = GameData.Instance.getRankPointsToLevel(_currentRankLevel + 1);
        }

        if (rankPointsFillBar)
        {
            // For example, 30 of 120 gives a fill of 0.25.
            rankPointsFillBar.fillAmount = isMaxRank ? 1f : (_currentRankPoints / rankPointsToNextLevel);
        }

        if (rankPointsAmountText)
        {
            if (isMaxRank)
            {
                rankPointsAmountText.text = Localizer.text("VALUE_MAX");
            }
            else
            {
                // Current points are truncated, so 99.7 of 100 shows "99 / 100".
                rankPointsAmountText.text = ((int)_currentRankPoints) + " / " + rankPointsToNextLevel;
            }
        }

        if (nextRankIcon)
        {
            nextRankIcon.gameObject.SetActive(!isMaxRank);
        }
    }

    private void updateRankTitle()
    {
        if (currentRankTitle)
        {
            currentRankTitle.text = Localizer.text(GameData.Instance.getPlayerRankName(_currentRankLevel));
        }
    }

    /// <summary>
    /// Shows the particle after the delay, then after one more real-time second opens the rank-up
    /// panel unless canShowRankUpPopup was cleared.
    /// </summary>
    IEnumerator showRankIconParticles(GameObject rankAchievedParticle, float delay) 
    {
        yield return new WaitForSecondsRealtime(delay);
        
        rankAchievedParticle.SetActive(true);

        yield return new WaitForSecondsRealtime(1f);
        
        if (canShowRankUpPopup) 
        {
            RankUpPopup.GetComponent<RankUpRewardPanel>().Show();
        }
    }

    IEnumerator scaleInRankIconCoroutine(GameObject rankIcon, GameObject rankAchievedParticle, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        rankIcon.SetActive(true);
        // The icon scales in from three times size over 0.2 s, ignoring time scale, and the
        // particle coroutine's 0.2 s delay matches that tween.
        var hashTable = new Hashtable();
        hashTable.Add("scale", Vector3.one * 3);
        hashTable.Add("time", 0.2f);
        hashTable.Add("ignoretimescale", true);
        hashTable.Add("easytype", " spring");
        iTween.ScaleFrom(rankIcon, hashTable);

        StartCoroutine(showRankIconParticles(rankAchievedParticle, 0.2f));

        AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);
        AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_3);
    }

    /// <summary>
    /// Hides the icon and particle at once so they stay hidden through the delay.
    /// </summary>
    public void scaleInRankIcon(GameObject rankIcon, GameObject rankAchievedParticle, float delay)
    {
        rankIcon.SetActive(false);
        rankAchievedParticle.SetActive(false);

        StartCoroutine(scaleInRankIconCoroutine(rankIcon, rankAchievedParticle, delay));
    }

    private void updateRankIcons()
    {
        if (currentRankIcon)
        {
            var rankIconPath = GameData.Instance.getPlayerRankIconPath(_currentRankLevel);
            // The sprite loads and the level-up animation plays only when the icon path changes. A
            // level-up that keeps the same path leaves _showLevelUpAnimation set for a later
            // change.
            if (rankIconPath != _currentRankIconPath) 
            {
                var rankIcon = Resources.Load<Sprite>(rankIconPath);
                if (_showLevelUpAnimation) 
                {
                    _showLevelUpAnimation = false;
                    scaleInRankIcon(currentRankIcon.gameObject, currentRankAchievedParticle, 0f);
                }
                
                _currentRankIconPath = rankIconPath;
                currentRankIcon.sprite = rankIcon;
            }
        }

        if (nextRankIcon)
        {
            var rankIconPath = GameData.Instance.getPlayerRankSmallIconPath(_currentRankLevel + 1);
            if (rankIconPath != _nextRankIconPath) 
            {
                _nextRankIconPath = rankIconPath;
                nextRankIcon.sprite = Resources.Load<Sprite>(rankIconPath);
            }
        }
    }

    private void updateRankPanel()
    {
        updateFillBarProgress();
        updateRankTitle();
        updateRankIcons();
    }

    /// <summary>
    /// The source is fetched once from the first SOUND_EXP_LOOP clip and reused; stopping it before
    /// playing restarts a loop that is already running.
    /// </summary>
    private void startCountingSound() {
        if (_countingSound == null) {
            var countingSoundSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP);
            _countingSound = countingSoundSpecs.getSource(countingSoundSpecs.sounds[0]);
        }
                
        _countingSound.loop = true;
        _countingSound.Stop();
        AudioManager.Instance.playSound(_countingSound);
    }

    /// <summary>
    /// The end sound plays only if a loop was started, and clearing the field makes repeated calls
    /// do nothing.
    /// </summary>
    private void stopCountingSound() {
        if (_countingSound) {
            _countingSound.loop = false;
            _countingSound.Stop();
            _countingSound = null;
            AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
        }
    }

    /// <summary>
    /// The count animates from whatever _currentRankPoints already shows; the sound starts only for
    /// an animated change.
    /// </summary>
    public void setRankPoints(int rankLevel, int rankPoints, float animationDuration = 0f)
    {
        _currentRankLevel = rankLevel;
        _targetRankPoints = rankPoints;
        _fillAnimationDuration = animationDuration;
        _fillAnimationStartingTime = Time.unscaledTime;

        if(animationDuration <= 0f) 
        {
            _currentRankPoints = rankPoints;
            _startingRankPoints = rankPoints;
        } else if( _currentRankPoints != _targetRankPoints)
        {
            startCountingSound();
        }

        if(rankPointsEarnedText)
        {
            // With a zero duration this is always 0, which hides the label. With animation,
            // showing 40 with a new value of 65 reads "+25".
            var pointsEarned = rankPoints - (int)_currentRankPoints;
            if (pointsEarned > 0)
            {
                rankPointsEarnedText.text = "+" + pointsEarned;
            }
            rankPointsEarnedText.gameObject.SetActive(pointsEarned > 0);
        }

        updateRankPanel();
    }

    IEnumerator setRankPointsDelayed(int rankLevel, int rankPoints, float animationDuration, float delay) 
    {
        yield return new WaitForSecondsRealtime(delay);
        setRankPoints(rankLevel, rankPoints, animationDuration);
    }

    /// <summary>
    /// Waits delay seconds of real time before applying.
    /// </summary>
    public void setRankPoints(int rankLevel, int rankPoints, float animationDuration, float delay) 
    {
        StartCoroutine(setRankPointsDelayed(rankLevel, rankPoints, animationDuration, delay));
    }

    public void setRank(int rankLevel)
    {
        // Instantly shows the given level with zero points.
        setRankPoints(rankLevel, 0);
        updateRankPanel();
    }
}
