/*
 * Abstract base for objectives that end when a single enemy dies. A subclass assigns enemy and
 * then calls SetActive, which moves the enemy to this object's position, registers a death
 * callback and parents this object to the enemy so the objective follows it. When the enemy dies,
 * the callback removes any boss behaviour, moves this object under MissionController and reports
 * completion.
 */
using UnityEngine;

public abstract class ObjectiveKillEnemy : MonoBehaviour, IObjectiveHandler {
    public string ObjectiveName;
    public int objectiveExp;
    public AnimationCurve expCurve;
    public int objectiveRankPoints;

    private Color indicatorColor;
    private HealthHandler _enemyHealthHandler;

    private bool _isActive;
    private bool _enemyKilled;

    /// <summary>
    /// Must be assigned before the base SetActive runs, which uses it without a null check.
    /// </summary>
    protected GameObject enemy;

    private void enemyKilled() {
        BossBehaviour boss = enemy.GetComponent<BossBehaviour>();
        if (boss) {
            Destroy(boss); // Remove boss scripting after killing. This will ensure that if a boss stays around, it won't execute the rest of it's action correctly.
        }
        _enemyKilled = true;
        // Moves this object out from under the enemy, because in Unity children are destroyed
        // along with their parent.
        transform.SetParent(MissionController.Instance.gameObject.transform);
        _enemyHealthHandler = null;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool isFailed() {
        return false;
    }

    public string GetName() {
        return ObjectiveName;
    }

    public string GetLocalizedName() {
        return Localizer.text(ObjectiveName);
    }

    public virtual void SetActive() {
        enemy.transform.position = transform.position;
        _enemyHealthHandler = enemy.GetComponent<HealthHandler>();
        _enemyHealthHandler.addOnDeathCallback(enemyKilled);
        _isActive = true;
        transform.SetParent(enemy.transform);
    }

    public bool IsFinished() {
        if (_enemyKilled)
            return true;

        // Also reports finished if the health handler shows death before the callback has run; the
        // handler check uses Unity's object null test.
        return _isActive && _enemyHealthHandler && _enemyHealthHandler.isDead();
    }

    public bool IsActive() {
        return _isActive;
    }

    public float GetProgress() {
        if (_enemyKilled)
            return 1;

        if (_enemyHealthHandler == null)
            return 0;

        // Damage dealt as progress: an enemy with 30 percent health left gives 0.7.
        return (1 - _enemyHealthHandler.getHealthPercentage());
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
    }

    public void DebugFinish() {
        _enemyKilled = true;
        if (_enemyHealthHandler != null) {
            _enemyHealthHandler.setHealth(0);
        }
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow() {
        return true;
    }

    public int GetObjectiveExp() {
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange() {
        // A fixed range of 3 units around this object, which follows the enemy while it is alive.
        return 3;
    }

    public Vector3 GetCapturePosition() {
        return transform.position;
    }
}
