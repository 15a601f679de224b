/*
 * Star condition that holds while the player's health fraction stays at or above minimumLifeLevel.
 * After a two-second grace period from init, each update fails the condition once health drops
 * below the threshold. On boss levels success comes when the boss dies; on other levels it comes
 * when the player beacon starts leaving.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/LifeMaintainStarCondition")]
public class LifeMaintainStarCondition : StarConditionScript
{
    public float minimumLifeLevel = 0.5f;
    private HealthHandler _playerHealthHandler;
    private GameObject _boss;
    private bool _isBossLevel;
    private float _checkConditionStartTime;

    public LifeMaintainStarCondition()
    {
    }
    
    public override void init(Image starIcon, Image progressFill, Text description)
    {
        base.init(starIcon, progressFill, description);
        _playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
        _checkConditionStartTime = Time.time + 2;
        _isBossLevel = GameData.Instance.isBossLevel();
    }

    public override float getProgress()
    {
        if (_failure) {
            return 0;
        }
        // Maps health between the threshold and full onto 0..1. With a 0.5 threshold, 75% health
        // shows 0.5, and anything below 50% shows 0.
        return _success == false ? Mathf.Max((_playerHealthHandler.getHealthPercentage() - minimumLifeLevel) / (1 - minimumLifeLevel), 0) : 1;
    }

    public override string getDescription()
    {
        string description = Localizer.text("STAR_CONDITION_PIONEER_LIFE_MAINTAIN");
        // A threshold of 0.25 is shown as 25.
        description = description.Replace("{0}", ((int)(minimumLifeLevel * 100)).ToString());
        return description;
    }

    private void bossDefeated()
    {
        // The guard decides the outcome only once, and a failure recorded earlier means no
        // success.
        if (!_successEvaluated) {
            _success = !_failure;
            if (_success && onSuccess != null) {
                onSuccess();
            }
            _successEvaluated = true;
        }
    }

    public override void update()
    {
        if (_isBossLevel)
        {
            if (_boss == null)
            {
                // The scene is searched every frame until a boss exists. Keeping it in _boss then
                // attaches the death callback once.
                BossEnemyHandler bossHandler = FindObjectOfType<BossEnemyHandler>();
                _boss = bossHandler != null ? bossHandler.gameObject : null;
                if (_boss)
                {
                    _boss.GetComponent<HealthHandler>().addOnDeathCallback(bossDefeated);
                }
            }
        }
        else
        {
            if (_failure == false && LevelController.Instance.playerBeacon.isLeaving() && _success == false)
            {
                _success = true;
                if (onSuccess != null) {
                    onSuccess();
                }
            }
        }
        if (Time.time > _checkConditionStartTime)
        {
            if (_playerHealthHandler != null && _playerHealthHandler.getHealthPercentage() < minimumLifeLevel)
            {
                if (_failure == false && onFailure != null) {
                    onFailure();
                }
                _failure = true;
            }
            progressFillImage.fillAmount = getProgress();
        }
        else
        {
            // During the grace period the bar stays full and health is not checked.
            progressFillImage.fillAmount = 1;
        }
    }

    public override void setStarConditionValue(string newValue)
    {
        minimumLifeLevel = 0;
        // Invariant culture makes "0.5" parse the same on every locale. If parsing fails, the
        // threshold is 0.
        float.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out minimumLifeLevel);
    }
}
