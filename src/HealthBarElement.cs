using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays player lives in game.
/// Change the pic as the player lose or gain life.
/// Class is being used specifically for the players to spawn a healthbar/shieldbar above them and track significant properties.
/// </summary>
public class HealthBarElement : MonoBehaviour {

    public GameObject healthBase;       //health bar base image
    public Image healthFill;    //element image
    public GameObject reloadBase;      //reload bar base image
    public Image reloadFill;            //reload bar image

    public GameObject timerBase;        //timer base for special powerups
    public Image timerFill;       //timer fill for special powerups
    public RectTransform textBase;
    public Text text;

    private GameObject _owner;   //caller
    private RectTransform _textRect;	//cache rect transform of top text
    private RectTransform _rect;	//cache rect transform of health bar
    private LevelController _controller; //reference to LevelController for uiCamera

    private Canvas _parentCanvas;    //cache parentCanvas
    public float offsetY = 75f; //offset for positioning health bar on top of player

    void Start()
    {
        _textRect = text.GetComponent<RectTransform>();
        _rect = GetComponent<RectTransform>();
        _controller = GameObject.Find("LevelController").GetComponent<LevelController>();
        _parentCanvas = Utils.findParentCanvas(gameObject);
        textBase.gameObject.SetActive(false);
    }

    /// <summary>
    /// usual update function (Every Update cycle)
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (_owner == null || _owner.activeSelf == false)   //either destroyed or deactivated
        {
            gameObject.SetActive(false);    //deactivate health bar
            return;
        }

        if (textBase.gameObject.activeSelf)
        {
            // Keeps the label background 10 units wider than its text, 5 on each side.
            textBase.sizeDelta = new Vector2(_textRect.rect.width + 10, textBase.rect.height);
        }

        Vector3 pos = CameraMain.main.WorldToViewportPoint(_owner.transform.position);   //convert world position of player into viewport relative to main camera
		// Shifts the viewport centre to 0 to fit a centre-anchored rect.
		pos.x = pos.x - 0.5f;	//move x back to icon
		pos.y = pos.y - 0.5f;	//move y back to icon

		//get screen position in relation to ui camera
		Vector3 screenPos = _controller.uiCamera.ViewportToScreenPoint(pos);

		//scale to canvas size
		screenPos = screenPos / _parentCanvas.scaleFactor;	//divide necessary ro pixels 1:1 with ui (so it will be displayed correctly)

		//offset health bar on top of player to keep track
		screenPos.y = screenPos.y + offsetY;

		//set position as screen position in relation to ui camera
		_rect.anchoredPosition = screenPos;
    }

    /// <summary>
    /// will assign the calling player to this element
    /// </summary>
    /// <param name="obj"></param>
    public void assignOwner(GameObject obj)
    {
        _owner = obj;
    }
}
