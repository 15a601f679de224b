/*
 * Turns pointer drags on this UI element into rotation of a chosen GameObject about the center of
 * its bounds. setTarget caches that center, preferring the Collider's bounds, then the Renderer's,
 * then the transform position, so the pivot stays where it was if the object later moves.
 * Horizontal drag turns the target around its own up axis and vertical drag around its right axis,
 * and each lock flag skips one of them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ObjectInputRotator : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public GameObject target;

    public bool lockX;
    public bool lockY;

    private bool isDragging;

    private Vector3 center;

    #region Unity methods

    private void Start()
    {
        setTarget(target);
    }

    #endregion

    #region public methods

    public void setTarget(GameObject target)
    {
        this.target = target;

        if (this.target == null)
            return;

        this.center = target.transform.position;
        if (target.GetComponent<Collider>())
            center = target.GetComponent<Collider>().bounds.center;
        else if( target.GetComponent<Renderer>())
            center = target.GetComponent<Renderer>().bounds.center;
    }

    #endregion

    #region IDragHandler

    void IDragHandler.OnDrag(PointerEventData data)
    {
        if (!target)
            return;
        // Each unit of pointer movement turns the target one degree, with the sign inverted.
        if (!lockX)
            target.transform.RotateAround(center, target.transform.up, -data.delta.x);
        if (!lockY)
            target.transform.RotateAround(center, target.transform.right, -data.delta.y);
        isDragging = true;
    }

    #endregion

    #region IEndDragHandler

    void IEndDragHandler.OnEndDrag(PointerEventData data)
    {
        if (!target)
            return;
        isDragging = false;
    }

    #endregion
}
