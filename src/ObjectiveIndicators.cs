/*
 * Keeps a fixed set of arrows pointing at the current mission's active objectives and nudges the
 * player toward the nearest one when they stay away from all of them. On start, and whenever
 * MissionController raises ObjectivesStatusChanged, arrows are assigned in order to objectives
 * that are active, not optional, unfinished and want an arrow; leftover arrows are hidden. Update
 * runs a 60 second timer while every arrow is either untargeted or more than 20 units from its
 * objective, then flags the closest one to remind.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectiveIndicators : MonoBehaviour {
    public List<ObjectiveArrow> ObjectiveArrows;
    /// <summary>
    /// Countdown in seconds, reset to the full 60 in any frame where some arrow is within 20 units.
    /// </summary>
    private float timeToActivateReminder = 60f;
    private const float reminderActivationTime = 60f;

    protected virtual void Start() {
        MissionController.Instance.ObjectivesStatusChanged += objectivesStatusChanged;
        objectivesStatusChanged();
    }
    /// <summary>
    /// Unsubscribes only while the controller still exists, so the event no longer calls into this
    /// destroyed component.
    /// </summary>
    protected virtual void OnDestroy() {
        if (MissionController.Instance) {
            MissionController.Instance.ObjectivesStatusChanged -= objectivesStatusChanged;
        }
    }

    private void Update() {
        ObjectiveArrow objectiveArrow = null;
        float closestDistance = float.PositiveInfinity;

        // Arrows without a target count as far away, and an empty list also yields true.
        bool showReminder = ObjectiveArrows.All(x => x.getTargetObjective() == null || x.DistanceFromObjective > 20f);

        // Reset reminders
        for (int i = 0; i < ObjectiveArrows.Count; i++) {
            // Cleared every frame, so at most one arrow reminds, and only after the timer has run
            // out.
            ObjectiveArrows[i].ShouldRemind = false;
        }
        if (showReminder) {
            if (timeToActivateReminder > 0) {
                timeToActivateReminder -= Time.deltaTime;
            }
            else {
                // Chooses the nearest far-away target: with distances of 35 and 50, the arrow at
                // 35 reminds.
                for (int i = 0; i < ObjectiveArrows.Count; i++) {
                    if (ObjectiveArrows[i].getTargetObjective() != null && ObjectiveArrows[i].DistanceFromObjective > 20f) {
                        if (ObjectiveArrows[i].DistanceFromObjective < closestDistance) {
                            objectiveArrow = ObjectiveArrows[i];
                            closestDistance = ObjectiveArrows[i].DistanceFromObjective;
                        }
                    }
                }
                if (objectiveArrow != null) {
                    objectiveArrow.ShouldRemind = true;
                }
            }
        }
        else {
            timeToActivateReminder = reminderActivationTime;
        }
    }

    private void objectivesStatusChanged() {
        List<Objective> activeObjectives = getActiveObjectives();
        for (int i = 0; i < ObjectiveArrows.Count; i++) {
            // Equivalent to i less than the count: with two objectives and three arrows, arrows 0
            // and 1 are set and arrow 2 is hidden, keeping its old target.
            bool hasObjective = (i <= activeObjectives.Count - 1);
            if (hasObjective) {
                ObjectiveArrows[i].SetColor(activeObjectives[i].Handler.GetColor());
                ObjectiveArrows[i].setTargetObjective(activeObjectives[i].ObjectiveGameObject.transform);
            }
            ObjectiveArrows[i].gameObject.SetActive(hasObjective);
        }
    }

    private List<Objective> getActiveObjectives() {
        List<Objective> list = new List<Objective>();
        List<Objective> objectives = GameData.Instance.GetCurrentMission().Objectives;
        for (int i = 0; i < objectives.Count; i++) {
            if (objectives[i].Handler.IsActive() && !objectives[i].IsOptional && objectives[i].Handler.ShowIndicatorArrow() && !objectives[i].Handler.IsFinished()) {
                list.Add(objectives[i]);
            }
        }
        return list;
    }
}
