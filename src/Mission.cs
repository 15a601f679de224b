using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One planet of the campaign: where it is played (planet type, map size, hand-placed pieces), its
/// objectives with the order they unlock in, its three star conditions, and what the planet popup
/// shows (name, hint).
/// </summary>
[CreateAssetMenu(fileName = "Mission", menuName = "Config/Galaxy/Mission")]
public class Mission : ScriptableObject
{
    public PlanetIds PlanetType;
    [Tooltip("Empty: a generated name is shown")]
    public string PlanetName;
    [Tooltip("Empty: a random campaign hint is shown")]
    public string HintId;
    public bool BossFight;
    [Tooltip("Zero: the map size grows with the level")]
    public Vector2 mapSize;
    public List<CustomLevelPiece> levelPieces = new List<CustomLevelPiece>();
    public List<Objective> Objectives = new List<Objective>();
    public List<ObjectiveDependency> ObjectivesDependencies = new List<ObjectiveDependency>();
    public List<StarCondition> starConditionsList = new List<StarCondition>();

    public bool IsBossFight()
    {
        return BossFight;
    }
}
