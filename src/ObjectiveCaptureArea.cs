/// <summary>
/// A capture-area objective: the player holds the circle for the capture time while the attached
/// spawner runs, then onObjectiveCompleted is raised (DroneMovement flies off on it). The game's
/// capture behaviour is ObjectiveRepairDigger's, which this takes over unchanged.
/// </summary>
public class ObjectiveCaptureArea : ObjectiveRepairDigger
{
}
