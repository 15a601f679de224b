/*
 * Runs a horizontal carousel of IBrowsableElement items. SetBrowsableElements fills the list and
 * activates the first item; taps or drags then pick another browsable element through
 * ActivateElement, which deactivates the rest and reports the index and tag through
 * OnActivateElement. Each frame Update eases ContentPanel so the active element sits where the
 * first one sat at Start, plus a decaying drag nudge. A drag gesture moves at most one element
 * until OnEndDrag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HorizontalBrowser : MonoBehaviour, IDragHandler, IEndDragHandler {

    [Header("References")]
    [Tooltip("Assign here a panel to which are browsable elements parented")]
    public RectTransform ContentPanel;

    private IBrowsableElement ActiveElement;

    public Action<int, string> OnActivateElement;


    private List<IBrowsableElement> BrowsableElements = new List<IBrowsableElement>();

    private Vector3 targetPosition;
    private Vector3 startPosition;
    private bool suspendDrag;
    private float drag;
    /// <summary>
    /// Guards ActivateElement against being entered again from an element's SetActive call or from
    /// the OnActivateElement callback.
    /// </summary>
    private bool semaphore;

    void Start()
    {
        startPosition = ContentPanel.anchoredPosition;
    }

    public void SetBrowsableElements(IBrowsableElement[] elements)
    {
        BrowsableElements.Clear();
        if (elements.Length > 0)
        {
            BrowsableElements.AddRange(elements);
            ActiveElement = BrowsableElements[0];
            ActivateElement(ActiveElement);

            //make all elements a button
            for (int i = 0; i < BrowsableElements.Count; i++)
            {
                Button b = (BrowsableElements[i] as MonoBehaviour).GetComponent<Button>();
                // Only elements without a Button get one with the tap listener; existing Buttons
                // are left unchanged.
                if (b == null)
                {
                    b = (BrowsableElements[i] as MonoBehaviour).gameObject.AddComponent<Button>();
                    
                    b.onClick.RemoveAllListeners();
                    b.onClick.AddListener(() => OnElementTap(b));
                }
            }
        }
        else
        {
            ActiveElement = null;
        }
    }

    void OnElementTap(Button button)
    {
        var element = button.GetComponent<IBrowsableElement>();
        if(ActiveElement != element)
        {
            ActivateElement(element);

            // ActivateElement ignores non-browsable elements, so the sound plays only for elements
            // it can switch to.
            if (element.IsBrowsable())
            {
                AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
            }
        }
    }

    void Update()
    {
        //move elements to position
        var entity = ActiveElement as MonoBehaviour;
        RectTransform rectTransform = (entity != null && entity.gameObject != null) ?
            entity.GetComponent<RectTransform>() : null;

        if (rectTransform != null && BrowsableElements.Count > 0)
        {
            Vector3 position = rectTransform.anchoredPosition - (BrowsableElements[0] as MonoBehaviour).GetComponent<RectTransform>().anchoredPosition;
            // Only the x offset is kept; e.g. an active element 400 units right of the first gives
            // a target 400 units left of the start position.
            position.y = 0;
            targetPosition = startPosition - position;
        }
        else
        {
            targetPosition = startPosition;
        }

        //Drag
        targetPosition.x += drag;
        // The nudge decays every frame; at 60 fps it keeps about 83 % of its value from one frame
        // to the next.
        drag *= 1 - Time.deltaTime * 10;


        // The step fraction is capped at 0.5 per frame (about 0.083 at 60 fps), so long frames
        // cannot overshoot the target.
        ContentPanel.anchoredPosition = Vector3.Lerp(ContentPanel.anchoredPosition, targetPosition,
            Mathf.Clamp(Time.deltaTime, 0f, 0.1f) * 5);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (suspendDrag)
        {
            return;
        }

        // Set before the search so one drag gesture moves at most one element; OnEndDrag clears
        // it.
        suspendDrag = true;

        int index = BrowsableElements.IndexOf(ActiveElement);
        int futureIndex = index;

        if (index < 0)
        {
            return;
        }

        //check direction
        if (eventData.delta.x < 0)
        {
            // A leftward drag moves to the next browsable element to the right, skipping
            // non-browsable ones; when there is none, the index stays put.
            for (int i = futureIndex + 1; i < BrowsableElements.Count; i++)
            {
                if (BrowsableElements[i].IsBrowsable())
                {
                    futureIndex = i;
                    break;
                }
            }
        }
        else if (eventData.delta.x > 0)
        {
            if (futureIndex > 0)
            {
                for (int i = futureIndex - 1; i >= 0; i--)
                {
                    if (BrowsableElements[i].IsBrowsable())
                    {
                        futureIndex = i;
                        break;
                    }
                }
            }
        }

        if (futureIndex < 0)
        {
            futureIndex = 0;
        }
        if (futureIndex >= BrowsableElements.Count)
        {
            futureIndex = BrowsableElements.Count - 1;
        }

        if (index != futureIndex)
        {
            ActivateElement(BrowsableElements[futureIndex]);
            drag = 0;
        }

        // The nudge follows the drag even without a switch; e.g. a delta of -4 gives -40, clamped
        // to ±100.
        drag = Mathf.Clamp(eventData.delta.x * 10f, -100f, 100f);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        suspendDrag = false;
    }

    public void ActivateElement(IBrowsableElement element)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (element == null)
        {
            return;
        }
        if (!element.IsBrowsable())
        {
            return;
        }
        if (semaphore)
        {
            return;
        }
        semaphore = true;
        
        BrowsableElements.ForEach(x =>
        {
            if (x != element)
            {
                x.SetActive(false);
            }
        });
        ActiveElement = element;
        if (ActiveElement != null)
        {
            ActiveElement.SetActive(true);
        }

        if(OnActivateElement != null)
        {
            // IndexOf gives -1 if the element was never added to the list.
            OnActivateElement(BrowsableElements.IndexOf(element), element.CustomTag);
        }

        semaphore = false;
    }

    public void Clear()
    {
        // Elements are not deactivated here; only the references are dropped.
        BrowsableElements.Clear();
        ActiveElement = null;
    }
}
