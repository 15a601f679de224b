/*
 * Keeps a notification badge that lives inside scrolling content visible. When its spot scrolls
 * past the viewport's right or left edge, LateUpdate pins it 70 units inside that edge at y -55.
 * Otherwise it stays at its original spot. The left or right arrow is unfolded to show which way
 * it lies. Arrows are animated only when that direction changes.
 */
using UnityEngine;

public class ScrollViewNotification : MonoBehaviour
{
    private float offset = 70f;
    private float verticalPosition = -55f;
    public RectTransform ScrollViewContent;
    public GameObject LeftArrow;
    public GameObject RightArrow;
    private RectTransform rectTransform;
    private Vector3 initialPosition;
    private float scrollVisibleAreaWidth;

    private int previousDirection;
    private int currentDirection;

    protected virtual void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Reparenting into the content first makes the cached position content-relative. The
        // viewport width is then read once from the content's parent.
        rectTransform.SetParent(ScrollViewContent);
        initialPosition = rectTransform.localPosition;
        // A y scale of 0 folds both arrows away. This matches the starting direction of 0, so
        // nothing animates until the badge first leaves its spot.
        LeftArrow.transform.localScale = new Vector3(1f, 0f, 1f);
        RightArrow.transform.localScale = new Vector3(1f, 0f, 1f);
        scrollVisibleAreaWidth = ScrollViewContent.parent.GetComponent<RectTransform>().rect.width;
    }

    protected virtual void LateUpdate()
    {
        Vector3 moveTo;
        // This is the badge's position within the viewport. For example, content x -300 and
        // initial x 500 give 200.
        float relPosition = ScrollViewContent.localPosition.x + initialPosition.x;
        if (relPosition > scrollVisibleAreaWidth + offset)
        {
            moveTo = new Vector3(scrollVisibleAreaWidth - offset, verticalPosition, initialPosition.z);
            moveTo -= ScrollViewContent.localPosition; //vracanja u relativno stanje parenta-ScrollViewa putem suprotne vrijednosti anchoredPositiona parenta-ScrollViewa
            currentDirection = 1;
        }
        else if (relPosition < 0 - offset)
        {
            moveTo = new Vector3(offset, verticalPosition, initialPosition.z);
            moveTo -= ScrollViewContent.localPosition; //vracanja u relativno stanje parenta-ScrollViewa putem suprotne vrijednosti anchoredPositiona parenta-ScrollViewa
            currentDirection = -1;
        }
        else
        {
            moveTo = initialPosition;
            currentDirection = 0;
        }
        rectTransform.localPosition = moveTo;

        // Tweens start only on a change, so they are not restarted every frame.
        if(previousDirection!=currentDirection)
        {
            if(currentDirection == -1)
            {
                animateArrow(0f, RightArrow);
                animateArrow(1f, LeftArrow);
            }
            else if(currentDirection == 1)
            {
                animateArrow(1f, RightArrow);
                animateArrow(0f, LeftArrow);
            }
            else
            {
                animateArrow(0f, RightArrow);
                animateArrow(0f, LeftArrow);
            }
            previousDirection = currentDirection;
        }
    }

    private void animateArrow(float scale, GameObject target)
    {
        iTween.Stop(target);
        // The target scale also serves as the duration, so showing takes 1 s and hiding snaps at
        // once.
        iTween.ScaleTo(target, new Vector3(1f, scale, 1f), scale);
    }

    private void animateNotification()
    {
        iTween.Stop(gameObject);
        rectTransform.localScale = new Vector3(1f, 1f, 1f);
        iTween.PunchScale(gameObject, new Vector3(1f, 1f, 0f), 1f);
    }
}
