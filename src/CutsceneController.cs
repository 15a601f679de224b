/*
 * Coordinates cutscene playback for a level. Awake decides whether to spawn the cutscene prefab
 * and sets the playing flag. Start then hides the listed objects and shows the letterbox stripes,
 * and startGame, called when the cutscene ends, restores those objects and slides the stripes
 * away. The flag makes that restore run once, and it relies on the active states saved in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutsceneController : MonoBehaviour
{
    public string[] cutscenesPath;
    public CameraFollow cameraScript;
    public GameObject cutscenePanel;
    public Text debugTimeText;
    public GameObject topStripe;
    public GameObject bottomStripe;
    public GameObject[] objectsToHide;
    public GameObject playerBeacon;
    private Vector3 originalPos;

    private bool _cutscenePlaying = false;
    private static CutsceneController _instance;
    private bool[] _objectsToHideActiveState;

    private GameObject cutscene;
    /// <summary>
    /// Found on first read and cached. It is null when no CutsceneController exists in the scene.
    /// </summary>
    public static CutsceneController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CutsceneController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        // The cutscene only plays on level 2 when a cutscene path exists: either when the
        // daily-rewards tutorial is unfinished, or when GameData asks for it.
        if ((GameData.Instance.getSessionLevel() == 2
            && !GameData.Instance.tutorialDailyRewardsCompleted
            && cutscenesPath.Length > 0)
            || (GameData.Instance.shouldShowCutscene()
            && GameData.Instance.getSessionLevel() == 2
            && cutscenesPath.Length > 0))
        {
            // Loads the first path from Resources and parents the instance to this object. The
            // playing flag is set here in Awake, so Start, which runs later, sees it.
            cutscene = Instantiate(Resources.Load(cutscenesPath[0]), Vector3.zero, Quaternion.Euler(Vector3.zero), transform) as GameObject;
            cutscene.SetActive(true);
            initCutscene();
        }
    }

    private void Start()
    {
        if (_cutscenePlaying)
        {
            // Keeps each object's own active state so that startGame restores it rather than
            // activating everything.
            _objectsToHideActiveState = new bool[objectsToHide.Length];
            for (var i = 0; i < objectsToHide.Length; i++)
            {
                _objectsToHideActiveState[i] = objectsToHide[i].activeSelf;
                objectsToHide[i].SetActive(false);
            }
            cutscenePanel.SetActive(true);
            showStripeBars(true);
        }
    }

    /// <summary>
    /// t runs from 0 (hidden) to 1 (shown). At t=1 the top bar sits at y=-45 and the bottom bar at
    /// y=45, both opaque. At t=0 they sit at y=45 and y=-45, transparent and inactive, so the bars
    /// slide 90 units while they fade.
    /// </summary>
    private void showStripeBarsTween(float t)
    {
        topStripe.SetActive(t > 0);
        topStripe.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 90f * (1f - t) - 45f);
        topStripe.GetComponent<Image>().color = new Color(0f, 0f, 0f, t);

        bottomStripe.SetActive(t > 0);
        bottomStripe.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -90f * (1f - t) + 45f);
        bottomStripe.GetComponent<Image>().color = new Color(0f, 0f, 0f, t);
    }

    public void showStripeBars(bool skipShowingTransition = false)
    {
        // Stopping first cancels a running stripe tween so that show and hide don't overlap.
        // iTween calls showStripeBarsTween by name on each update. With the skip flag the tween
        // runs from 1 to 1, which holds the bars fully shown.
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject,
            iTween.Hash(
                "from",
                skipShowingTransition ? 1f : 0f,
                "to", 1f,
                "time", 0.5f,
                "onupdate", "showStripeBarsTween"));
    }

    public void hideStripeBars(bool skipHidingTransition = false)
    {
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject,
            iTween.Hash(
                "from",
                skipHidingTransition ? 0f : 1f,
                "to", 0f,
                "time", 0.5f,
                "onupdate", "showStripeBarsTween"));
    }

    public void initCutscene()
    {
        _cutscenePlaying = true;
    }

    public bool isCutScenPlaying()
    {
        return _cutscenePlaying;
    }

    public void startGame()
    {
        if (_cutscenePlaying == false)
        {
            return;
        }
        _cutscenePlaying = false;

        playerBeacon.SetActive(true);
        hideStripeBars();
        for (var i = 0; i < objectsToHide.Length; i++)
        {
            objectsToHide[i].SetActive(_objectsToHideActiveState[i]);
        }
    }

    public void setCameraTarget(Vector3 position)
    {
        cameraScript.setLookAtPosition(position);
    }

    public void setCameraZoom(float zoom)
    {
        cameraScript.setCameraZoom(zoom);
    }
}
