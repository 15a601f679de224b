using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a timer on mouse position, used for power-ups that have a duration.
/// </summary>
public class DurationElement : MonoBehaviour
{
    //fill images
    public Image TimerFill;    // Reference to the timer background image for filling

    /// <summary>
    /// The bar hides itself when this object is destroyed or deactivated.
    /// </summary>
    private GameObject owner;   //caller
	private LevelController controller; //reference to LevelController for uiCamera

    private Canvas parentCanvas;    //cache parentCanvas
    public float OffsetY; //offset for positioning health bar on top of player
	private RectTransform rect;	//cache rect transform

    private float duration = 0f; //duration to background will fill, will destroy gameobject when done
    private float startTimestamp;   // save start timestamp
    private bool counting = false; // bool to check whether start counting or not

    void Start()
    {
        rect = GetComponent<RectTransform>();
        // Without an object named LevelController, controller stays null and LateUpdate throws.
        if (GameObject.Find("LevelController") != null)
            controller = GameObject.Find("LevelController").GetComponent<LevelController>();

        parentCanvas = Utils.findParentCanvas(gameObject);
    }

    /// <summary>
    /// usual update function (Every Update cycle)
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (owner == null || owner.activeSelf == false)   //either destroyed or deactivated
        {
            gameObject.SetActive(false);    //deactivate health bar
            return;
        }

        Vector3 pos = CameraMain.main.WorldToViewportPoint(owner.transform.position);   //convert world position of player into viewport relative to main camera
		// Shifting by 0.5 makes the viewport centre (0.5, 0.5) map to 0, which fits a
		// centre-anchored rect.
		pos.x = pos.x - 0.5f;	//move x back to icon
		pos.y = pos.y - 0.5f;	//move y back to icon

		//get screen position in relation to ui camera
		Vector3 screenPos = controller.uiCamera.ViewportToScreenPoint(pos);

		//scale to canvas size
		screenPos = screenPos / parentCanvas.scaleFactor;	//divide necessary ro pixels 1:1 with ui (so it will be displayed correctly)

		//offset health bar on top of player to keep track
		screenPos.y = screenPos.y + OffsetY;

		//set position as screen position in relation to ui camera
		rect.anchoredPosition = screenPos;
    }

    void Update()
    {
        float EntireDuration;
        if (counting)
        {            

            // With the default duration of 0 the object is destroyed on the first counted frame.
            if (Time.time - startTimestamp < duration)
            {
                EntireDuration = duration;
                // change filling bar to  duration
                TimerFill.fillAmount = (EntireDuration - ((Time.time - startTimestamp))) / EntireDuration;
            }
            else
            {
                // destroy object when timer runs out
                Destroy(gameObject);
            }
        }
    }
    public void SetDuration(float duration)
    {
        this.duration = duration;
    }

    /// <summary>
    /// Call SetDuration first; the timer runs on scaled time, so it pauses with Time.timeScale 0.
    /// </summary>
    public void StartCounting()
    {
        // show the timer
        gameObject.SetActive(true);
        startTimestamp = Time.time;
        counting = true;
    }
    /// <summary>
    /// call to reset start timestamp from outside when it should be shown longer
    /// </summary>
    public void refreshStartTimestamp()
    {
        startTimestamp = Time.time;
    }

    /// <summary>
    /// will assign the calling player to this element
    /// </summary>
    /// <param name="obj"></param>
    public void assignOwner(GameObject obj)
    {
        owner = obj;
    }
}
