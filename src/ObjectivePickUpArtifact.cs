/*
 * Artifact pickup that appears only when it is one of the mission's optional objectives not yet
 * completed on this level, and that records the session artifact once after the base pickup
 * reports finished.
 */
using UnityEngine;

public class ObjectivePickUpArtifact : ObjectivePickUpItem {
    private bool _artifactCollected;

    public override void SetActive() {
        int index = MissionController.Instance.getOptionalObjectiveIndex(gameObject);
        int level = GameData.Instance.getSessionLevel();

        // A negative index, or an optional objective already completed on this level, leaves the
        // circle and the pickup hidden.
        _isActive = index >= 0 && !GameData.Instance.isOptionalObjectiveOnMissionCompleted(level, index);
        _objectiveCircle.gameObject.SetActive(_isActive);
        pickupObject.SetActive(_isActive);
    }

    protected override void Update() {
        base.Update();

        if (_isActive && _finished && !_artifactCollected) {
            GameData.Instance.setSessionArtifactCollected();
            _artifactCollected = true;
        }
    }
}
