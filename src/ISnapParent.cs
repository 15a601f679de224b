using UnityEngine;

/// <summary>
/// Owner of the rect that a SnapGroup's item snaps into.
/// </summary>
public interface ISnapParent
{
    RectTransform GetSnapParent();
}
