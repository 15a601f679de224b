using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Some kind of UI stuff.
/// Pretty much what a raw image would be.
/// </summary>
public class TouchArea : Graphic
{
    /// <summary>
    /// Both dirty calls are no-ops and the mesh is empty, so nothing is drawn, but raycasts can
    /// still hit the rectangle.
    /// </summary>
    public override void SetMaterialDirty() { }
    public override void SetVerticesDirty() { }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
