using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A ScrollRect that hands drags along a blocked axis to another scroll view, so an inner list can
/// sit inside a parent that scrolls the other way.
/// </summary>
public class ScrollRectExtended : ScrollRect
{
    [Header("Extended Version Properties")]
    public bool PreventHorizontalScrolling;
    [Tooltip("Scroll Rect to pass horizontal scrolling events to")]
    public ScrollRect HorizontalScrollingSrollRectReference;
    public bool PreventVerticalScrolling;
    [Tooltip("Scroll Rect to pass vertical scrolling events to")]
    public ScrollRect VerticalScrollingSrollRectReference;

    // Is drag thresshold passed.
    private bool DragDetected;
    // Is this a horizontal scrolling
    private bool DragHorizontal;
    // Is this a vertical scrolling
    private bool DragVertical;

    /// <summary>
    /// The axis is decided once per drag, on the first begin-drag whose delta passes 5 units on
    /// either axis; below that, this view scrolls itself.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (!DragDetected)
        {
            if (PreventHorizontalScrolling || PreventVerticalScrolling)
            {

                // Detect Drag Thresshold passing.
                if (Mathf.Abs(eventData.delta.x) > 5 || Mathf.Abs(eventData.delta.y) > 5)
                {
                    // Horizontal wins only when the x delta is strictly larger than the y delta; a
                    // perfect diagonal falls through to this view.
                    if (PreventHorizontalScrolling == true && HorizontalScrollingSrollRectReference != null // Check if horizontal scrolling is prevented and we have a reference to Horizontal Scroll View
                        && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) // Check if this a horizontal scrolling
                    {
                        DragHorizontal = true;
                        HorizontalScrollingSrollRectReference.OnBeginDrag(eventData); // Send OnBeginDrag to parent Horizontal Scroll View
                    }
                    else if(PreventVerticalScrolling == true && VerticalScrollingSrollRectReference != null // Check if vertical scrolling is prevented and we have a reference to Vertical Scroll View
                        && Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y)) // Check if this a vertical scrolling
                    {
                        DragVertical = true;
                        VerticalScrollingSrollRectReference.OnBeginDrag(eventData); // Send OnBeginDrag to parent Vertical Scroll View
                    }
                    else
                    {
                        // Both flags are cleared so that OnDrag and OnEndDrag also stay with this
                        // view.
                        DragHorizontal = false;
                        DragVertical = false;
                        base.OnBeginDrag(eventData);
                    }

                    DragDetected = true; // Mark drag threshold for pass
                    // Returning here keeps this view from also starting its own drag when the
                    // event went to a parent.
                    return; // Send events to parent Horizontal Scroll or do base events
                }
            }
        }
        base.OnBeginDrag(eventData);
    }

    /// <summary>
    /// DragHorizontal and DragVertical are cleared here, so the axis chosen for one drag
    /// does not carry into the next one.
    /// </summary>
    public override void OnEndDrag(PointerEventData eventData)
    {
        if (!DragHorizontal && !DragVertical)
        {
            base.OnEndDrag(eventData);
        } // Send events to parent Horizontal Scroll or do base events
        else
        {
            // Horizontal is checked first, so with both axes prevented and both references set,
            // end events always go to the horizontal parent.
            if (PreventHorizontalScrolling == true && HorizontalScrollingSrollRectReference != null) // Check if horizontal scrolling is prevented and we have a reference to Horizontal Scroll View
            {
                    HorizontalScrollingSrollRectReference.OnEndDrag(eventData); // Send OnEndDrag to parent Horizontal Scroll View
            }
            else if (PreventVerticalScrolling == true && VerticalScrollingSrollRectReference != null) // Check if vertical scrolling is prevented and we have a reference to Vertical Scroll View
            {
                VerticalScrollingSrollRectReference.OnEndDrag(eventData); // Send OnEndDrag to parent Vertical Scroll View
            }
        
        }
        // DragDetected and the axis flags are reset, which lets the next drag pass through the
        // threshold check again.
        DragDetected = false;
        DragHorizontal = false;
        DragVertical = false;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (!DragHorizontal && !DragVertical)
        {
            base.OnDrag(eventData);
        }
        else
        {
            // Routing goes by the configured flags, not by which parent actually received
            // OnBeginDrag.
            if (PreventHorizontalScrolling == true && HorizontalScrollingSrollRectReference != null) // Check if horizontal scrolling is prevented and we have a reference to Horizontal Scroll View
            {
                HorizontalScrollingSrollRectReference.OnDrag(eventData); // Send OnDrag to parent Horizontal Scroll View
            }
            else if (PreventVerticalScrolling == true && VerticalScrollingSrollRectReference != null) // Check if vertical scrolling is prevented and we have a reference to Vertical Scroll View
            {
                VerticalScrollingSrollRectReference.OnDrag(eventData); // Send OnDrag to parent Vertical Scroll View
            }
        }
    } // Send events to parent Horizontal Scroll or do base events


    // Sets a reference to Parent Horizontal Scroll View
    public void SetHorizontalScrollingSrollRectReference(ScrollRect PassedScrollRect)
    {
        HorizontalScrollingSrollRectReference = PassedScrollRect;
    }

    // Sets a reference to Parent Vertical Scroll View
    public void SetVerticalScrollingSrollRectReference(ScrollRect PassedScrollRect)
    {
        VerticalScrollingSrollRectReference = PassedScrollRect;
    }
}
