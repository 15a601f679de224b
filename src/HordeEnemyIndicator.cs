/*
 * In horde sessions only, points an objective arrow at the nearest priority-adjusted hostile. It
 * searches again every 0.5 s, or at once when the current target is missing or dead. The arrow is
 * hidden when there is no hostile or the nearest one is within enemyMinDistance.
 */
using UnityEngine;

public class HordeEnemyIndicator : MonoBehaviour
{
    public ObjectiveArrow arrow;
    public Color arrowColor;
    public float enemyMinDistance = 12.0f;

    private float _findNextTargetTimestamp;

    void Awake()
    {
        // Don't allow script to work if we are not in horde mode.
        if (!GameData.Instance.isHordeSession())
        {
            // Removes only this component, so it never runs outside horde mode.
            Destroy(this);
        }
    }

    void Start()
    { 
        arrow.SetColor(arrowColor);
    }

    void Update()
    {
        if (Time.time >= _findNextTargetTimestamp || !hasValidTarget())
        {
            _findNextTargetTimestamp = Time.time + 0.5f;

            findNewTarget();
        }
    }

    bool hasValidTarget()
    {
        var target = arrow.getTargetObjective();
        if (target == null)
            return false;

        HealthHandler healthHandler = target.gameObject.GetComponent<HealthHandler>();
        if (healthHandler == null || healthHandler.isDead() == true)
            return false;

        return true;
    }

    void findNewTarget()
    {
        GameObject closestPriorityTarget = LevelInfo.Instance.findClosestPriorityAdjusted(this.transform.position, false, HealthType.TYPE_HOSTILE);

        if (closestPriorityTarget)
        {
            var distance = (closestPriorityTarget.transform.position - this.transform.position).sqrMagnitude;
            // Compares squared values to avoid a square root, e.g. 12 → 144.
            if (distance >= enemyMinDistance * enemyMinDistance)
            {
                arrow.setTargetObjective(closestPriorityTarget.transform);
                arrow.gameObject.SetActive(true);
            }
            else
            {
                arrow.gameObject.SetActive(false);
            }
        }
        else
        {
            arrow.gameObject.SetActive(false);
        }
    }
}
