/*
 * Drives the tutorial overlay: a dimmed background, highlighted UI elements drawn above it, a hint
 * panel with a robot portrait that can be mirrored to either side, and the tutorial hand, whose
 * movement is passed on to TutorialHandHandler. Callers reach it through the static Instance.
 * Background fades run as iTween value tweens that write both the overlay colour and
 * currentFadeValue, so each new fade starts from wherever the last one stopped. Highlighting gives
 * an element its own Canvas and raycaster and records it in a list that the removal methods empty.
 * Awake must run before SetHintText and SetPortraitSide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialManager : MonoBehaviour 
{
	public TutorialHandHandler TutorialHandHandler;
    public Image BackgroundFade;
    public Image TutorialHint;
    public Image UpperHintArrow;
    public Image LowerHintArrow;
    public Image LeftHintArrow;
    public Image RightHintArrow;
    public Text TextHint;
    public GameObject RobotFrameRoot;
    public GameObject RobotImage;

    // the side of the screen the hint is. This allows to flip the text and the portrait
    public enum ETutorialHintPortraitSide
    {
        HINT_PORTRAIT_SIDE_LEFT,
        HINT_PORTRAIT_SIDE_RIGHT
    }

    // constants for portrait side management
    private float DefaultHintTextLeftValue;
    private float DefaultRobotFrameX;
    private float DefaultRobotImageScaleX;

    private Typewriter typewriter;
    private List<GameObject> highlightedGameObjects;
    
    /// <summary>
    /// Found lazily with FindObjectOfType on first access and cached in _instance, so an object
    /// placed in the scene is enough and later calls skip the search.
    /// </summary>
    public static TutorialManager Instance
    {
        get { 
            if(_instance == null)
            {
                _instance = FindObjectOfType<TutorialManager>();
            }
            return _instance;
        }
    }

    private static TutorialManager _instance = null;

    /// <summary>
    /// Last alpha written to BackgroundFade; each fade tween starts from it, for example 0 to 0.7
    /// on the first FadeBackgroundIn.
    /// </summary>
    private float currentFadeValue;
    private float minFadeValue = 0;
    private float maxFadeValue = 0.7f;
    private float animLength = 2;

    private ETutorialHintPortraitSide CurrentPortraitSide;

    protected virtual void Awake()
    {
        highlightedGameObjects = new List<GameObject>();
        typewriter = TutorialHint.GetComponentInChildren<Typewriter>();
        // The portrait defaults are read only when all three references are set, and
        // SetPortraitSide checks the same condition before it uses them.
        if (TextHint != null && RobotFrameRoot != null && RobotImage != null)
        {
            DefaultHintTextLeftValue = TextHint.GetComponent<RectTransform>().anchoredPosition.x;
            DefaultRobotFrameX = RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition.x;
            DefaultRobotImageScaleX = RobotImage.GetComponent<RectTransform>().localScale.x;
        }
    }

	// make the tutorial hand follow a target using its relative position in the UI. offset is usually kept to zero
	public void SetTutorialHand(GameObject TargetUIElement)
	{
		TutorialHandHandler.TweenUIPosition(TargetUIElement, Vector2.zero);
	}

    // make the tutorial hand follow a target using its relative position in the UI. offset can be defined in the call
    public void SetTutorialHand(GameObject TargetUIElement, Vector2 relativeOffset)
    {
        TutorialHandHandler.TweenUIPosition(TargetUIElement, relativeOffset);
    }

    // draw a target UI element above the background fade, this method adds some component that are required for it to work.
    public void HighlightUIElement(GameObject TargetUIElement)
    {
        // The element gets its own Canvas with overrideSorting on the IngameTutorial sorting layer
        // so it can draw above the fade, plus a GraphicRaycaster so it can still take clicks on
        // that separate canvas.
        Canvas highlightCanvas = TargetUIElement.AddComponent<Canvas>();
        if (highlightCanvas != null)
        {
            highlightCanvas = TargetUIElement.GetComponent<Canvas>();
        }

        if (highlightCanvas != null)
        {
            highlightCanvas.overrideSorting = true;
            highlightCanvas.sortingLayerID = SortingLayer.NameToID("IngameTutorial");
            TargetUIElement.AddComponent<GraphicRaycaster>();
            // Recorded so RemoveAllUIElementsFromHightlight can undo it later.
            highlightedGameObjects.Add(TargetUIElement);
        }
    }

    // removes a UI element from the highlight
    public void RemoveUIElementFromHightlight(GameObject TargetUIElement)
    {
        // The raycaster is destroyed before the Canvas because GraphicRaycaster requires a Canvas
        // on the same object.
        GraphicRaycaster highlightRaycaster = TargetUIElement.GetComponent<GraphicRaycaster>();
        if (highlightRaycaster)
        {
            Destroy(highlightRaycaster);
        }
        Canvas highlightCanvas = TargetUIElement.GetComponent<Canvas>();
        if (highlightCanvas)
        {
            Destroy(highlightCanvas);
        }
        highlightedGameObjects.Remove(TargetUIElement);
        // Queues a layout rebuild so the element is laid out again once the nested canvas is gone.
        LayoutRebuilder.MarkLayoutForRebuild(TargetUIElement.GetComponent<RectTransform>());
    }

    public void RemoveAllUIElementsFromHightlight()
    {
            // This loop ends only because each call removes the element at index 0 from the list.
            while(highlightedGameObjects.Count > 0)
            {
                RemoveUIElementFromHightlight(highlightedGameObjects[0]);
            }
    }
    
    public void FadeBackgroundIn()
    {
        // Stopping any running tween on this object keeps two fades from writing the overlay alpha
        // at once.
        iTween.Stop(gameObject);
        iTween.ValueTo(
            gameObject,
            iTween.Hash(
                "from", currentFadeValue,
                "to", maxFadeValue,
                "time", animLength,
                "easeType", iTween.EaseType.easeOutCubic,
                "onupdate", "updateBackgroundFade"));
    }

    public void FadeBackgroundOutIn()
    {
        iTween.Stop(gameObject);
        iTween.ValueTo(
            gameObject,
            iTween.Hash(
                "from", currentFadeValue,
                "to", minFadeValue,
                "time", animLength,
                "easeType", iTween.EaseType.easeOutCubic,
                "onupdate", "updateBackgroundFade",
                "oncomplete", "FadeBackgroundIn"));
    }

    public void FadeBackgroundOut()
    {
        iTween.Stop(gameObject);
        iTween.ValueTo(
            gameObject,
            iTween.Hash(
                "from", currentFadeValue,
                "to", minFadeValue,
                "time", animLength,
                "easeType", iTween.EaseType.easeOutCubic,
                "onupdate", "updateBackgroundFade"));
    }

    /// <summary>
    /// Called by iTween on every tween update; the overlay stays black and only its alpha changes.
    /// </summary>
    private void updateBackgroundFade(float value)
    {
        BackgroundFade.color = new Color(0f, 0f, 0f, value);
        currentFadeValue = value;
    }

    // sets the text of the tutorial hint
    public void SetHintText(string text)
    {
        // The typewriter is taken in Awake from TutorialHint's children.
        typewriter.setText(text);
    }

	// sets the side of the hint text and the robot portrait
    public void SetPortraitSide(ETutorialHintPortraitSide Side)
    {
        if(TextHint != null && RobotFrameRoot != null && RobotImage != null)
        {
            CurrentPortraitSide = Side;

            // The right side mirrors the left by negating the stored x values and the portrait's x
            // scale. For example, a text x of 120 becomes -120, and a scale of 1 becomes -1, which
            // flips the image.
            switch (Side)
            {
                case ETutorialHintPortraitSide.HINT_PORTRAIT_SIDE_LEFT:
                    TextHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultHintTextLeftValue,
                                                                                          TextHint.GetComponent<RectTransform>().anchoredPosition.y);
                    RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultRobotFrameX,
                                                                                                RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition.y);
                    RobotImage.GetComponent<RectTransform>().localScale = new Vector3(DefaultRobotImageScaleX,
                                                                                      RobotImage.GetComponent<RectTransform>().localScale.y,
                                                                                      RobotImage.GetComponent<RectTransform>().localScale.z);
                    break;

                case ETutorialHintPortraitSide.HINT_PORTRAIT_SIDE_RIGHT:
                    TextHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultHintTextLeftValue * -1,
                                                                                          TextHint.GetComponent<RectTransform>().anchoredPosition.y);
                    RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultRobotFrameX * -1,
                                                                                                RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition.y);
                    RobotImage.GetComponent<RectTransform>().localScale = new Vector3(DefaultRobotImageScaleX * -1,
                                                                                      RobotImage.GetComponent<RectTransform>().localScale.y,
                                                                                      RobotImage.GetComponent<RectTransform>().localScale.z);
                    break;
            }
        }
    }


	// set the position of the tutorial hint relatively to a target object
    public void SetTutorialHintRelativePosition(RectTransform targetObject,Vector2 relativeOffset)
    {
        Vector2 offset;
        // The offset is scaled by the hint's own size, not the target's. A relativeOffset of (0.5,
        // 0.5) on a 200 by 100 hint gives (100, 50), added to the target's rect centre in the
        // target's local space.
        offset = new Vector2(TutorialHint.rectTransform.rect.size.x * relativeOffset.x, TutorialHint.rectTransform.rect.size.y * relativeOffset.y);
        Vector3 offset2 = new Vector3(offset.x,offset.y,0);
        Vector3 rightTopCornerWorld = targetObject.TransformPoint((Vector3)targetObject.rect.center + offset2);
        Vector3 rightTopCornerNorm = CameraMain.main.WorldToViewportPoint(rightTopCornerWorld);
        // The point goes to the main camera's viewport and back to world space with the same
        // camera, and the result becomes the hint's world position.
        Vector3 rightTopCornerOrigin = CameraMain.main.ViewportToWorldPoint(rightTopCornerNorm);
        TutorialHint.transform.position = rightTopCornerOrigin;
    }

    public System.Action onFadeClicked;
    public void fadeClicked()
    {
        // Does nothing when no handler is assigned.
        if(onFadeClicked != null)
        {
            onFadeClicked();
        }
    }

    // Show GameObject
    public static IEnumerator FadeIn(GameObject target, float time)
    {
        // The target must have a CanvasGroup; its alpha is reset to 0 so the fade always starts
        // from fully hidden.
        CanvasGroup canvasGroup = target.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        float startAlpha = Time.time;

        // Mathf.Lerp clamps its factor, so the alpha reaches exactly 1 once elapsed time reaches
        // time, and the loop then ends.
        while (canvasGroup.alpha != 1)
        {
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, (Time.time - startAlpha) / time);
            yield return null;
        }
    }

    public static IEnumerator DelayedFadeOut(GameObject target, float time, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        CanvasGroup canvasGroup = target.GetComponent<CanvasGroup>();
        // After the delay the alpha is forced to 1 and reaches exactly 0 after time seconds,
        // because Lerp clamps its factor.
        canvasGroup.alpha = 1f;
        float startAlpha = Time.time;

        while (canvasGroup.alpha != 0)
        {
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, (Time.time - startAlpha) / time);
            yield return null;
        }

        // The object is deactivated only after it is fully transparent.
        target.SetActive(false);
    }
}
