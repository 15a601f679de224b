using System;

/// <summary>
/// The objective at ChildIndex becomes available only after the one at ParentIndex is completed
/// (indices into the mission's Objectives).
/// </summary>
[Serializable]
public class ObjectiveDependency
{
    public int ParentIndex;
    public int ChildIndex;
}
