using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An objective of a mission: the prefab its scene object is made from and whether it is optional. CreateObjective makes
/// the scene object for a level; until the objectives it depends on are done (ParentObjectives,
/// filled by the mission controller) it stays inactive.
/// </summary>
[Serializable]
public class Objective
{
    public GameObject ObjectivePrefab;
    public bool IsOptional;

    [NonSerialized]
    public GameObject ObjectiveGameObject;
    [NonSerialized]
    public IObjectiveHandler Handler;
    [NonSerialized]
    public List<int> ParentObjectives = new List<int>();

    public void CreateObjective()
    {
        ObjectiveGameObject = UnityEngine.Object.Instantiate(ObjectivePrefab);
        Handler = ObjectiveGameObject.GetComponent<IObjectiveHandler>();
        if (Handler == null)
            Handler = ObjectiveGameObject.GetComponentInChildren<IObjectiveHandler>();
        ParentObjectives = new List<int>();
    }
}
