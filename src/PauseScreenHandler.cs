/*
 * Runs the in-game pause overlay. togglePause switches between pauseGame and resumeGame. pauseGame
 * slides the listed objects 1000 units left, pauses the LevelController, and tweens the dimmer and
 * button column in. resumeGame tweens them back out, then after 0.3 real seconds resumes the
 * controller, hides the overlay and restores the objects. Enabling and disabling the overlay
 * pushes and pops it on GameData's window stack, and init caches the colors and iTween argument
 * tables once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PauseScreenHandler : MonoBehaviour
{
    public LevelController controller;

    public Image soundDisabledImage;
    public Image musicDisabledImage;

    public Image soundButtonBg;
    public Image musicButtonBg;

    public Image dimmerImage;
    public Color disabledColor;
    public GameObject buttonBase;
    public GameObject debugButton;

    public List<GameObject> objectsToHide;

    /// <summary>
    /// Guards init so the original colors are captured only once, before any tween has changed
    /// them.
    /// </summary>
    private bool _initDone;
    private bool _isPaused;

    // Cached colors
    private Color _soundBgColor;
    private Color _musicBgColor;
    private Color _dimmerColor;

    // Cached hashtables (because garbage allocation when creating each time)
    private Hashtable _colorArgs;
    private Hashtable _hideArgs;

    void Start()
    {
        init();

        // Start hides the overlay unless SetIsPaused or togglePause has already marked it as
        // paused.
        if (!_isPaused)
        {
            gameObject.SetActive(false);
        }

        if (Debug.isDebugBuild)
        {
            debugButton.SetActive(true);
        }
    }

    void OnEnable()
    {
        // Every enable pushes and every disable pops, so the two stay paired. The disable side
        // checks for a missing GameData instance before popping.
        GameData.Instance.pushWindowOnStack(gameObject);
    }

    void OnDisable()
    {
        if (GameData.Instance != null)
        {
            GameData.Instance.popLastWindowFromStack();
        }
    }

    void init()
    {
        if (!_initDone)
        {
            _initDone = true;

            _soundBgColor = soundButtonBg.color;
            _musicBgColor = musicButtonBg.color;
            _dimmerColor = dimmerImage.color;

            // Both tables set ignoretimescale, so the tweens run while the game is paused.
            // ColorFrom uses _colorArgs to fade in from clear and ColorTo uses it to fade out to
            // clear, each over 0.3s; _hideArgs does the same for the button column with x = -250.
            _colorArgs = new Hashtable() { { "easeType", iTween.EaseType.easeOutSine }, { "color", Color.clear }, { "time", 0.3f }, { "isrect", true }, { "movetopath", false }, { "ignoretimescale", true }, { "includechildren", false } };
            _hideArgs = new Hashtable() { { "easeType", iTween.EaseType.easeOutSine }, { "x", -250 }, { "time", 0.3f }, { "isrect", true }, { "movetopath", false }, { "ignoretimescale", true } };
        }
    }

    public bool isPaused()
    {
        return _isPaused;
    }

    public void SetIsPaused(bool NewIsPaused)
    {
        _isPaused = NewIsPaused;
    }

    public void togglePause()
    {
        // cannot resume if not in game (returning to menu)
        if (_isPaused || Time.timeScale != 0)
        {
            init();

            _isPaused = !_isPaused;

            if (_isPaused)
            {
                UnityEngine.Debug.Log("rowan--PauseScreenHandler--isPaused广告暂停");
                pauseGame();
            }
            else
            {
                resumeGame();
            }
        }
    }

    public void pauseGame()
    {
        // Move active objects away
        for (int i = 0; i < objectsToHide.Count; i++)
        {
            // Shifts each object in world x; the +1000 in gameResume undoes it, so pause and
            // resume must alternate to return the objects to their starting positions.
            var pos = objectsToHide[i].transform.position;
            objectsToHide[i].transform.position = new Vector3(pos.x - 1000, pos.y, pos.z);
        }

        gameObject.SetActive(true);

        if (controller != null)
            controller.pauseGame();

        setButtonImageStates();

        dimmerImage.color = _dimmerColor;

        RectTransform btnTransform = buttonBase.GetComponent<RectTransform>();
        // Places the column half its own width from the anchor, the spot that MoveFrom animates
        // back to from the _hideArgs x value.
        btnTransform.anchoredPosition = new Vector2(btnTransform.rect.width / 2.0f, btnTransform.anchoredPosition.y);

        iTween.ColorFrom(gameObject, _colorArgs);
        iTween.MoveFrom(buttonBase, _hideArgs);

        SWRVE.SendEvent("mission.optionScreen");
        SWRVE.SendUserAttributes();
    }

    public void setButtonImageStates()
    {
        // Uses the cached colors so that re-enabling restores the original background instead of
        // disabledColor.
        if (GameData.Instance.isSoundEnabled())
        {
            soundDisabledImage.gameObject.SetActive(false);
            soundButtonBg.color = _soundBgColor;
        }
        else
        {
            soundDisabledImage.gameObject.SetActive(true);
            soundButtonBg.color = disabledColor;
        }

        if (GameData.Instance.isMusicEnabled())
        {
            musicDisabledImage.gameObject.SetActive(false);
            musicButtonBg.color = _musicBgColor;
        }
        else
        {
            musicDisabledImage.gameObject.SetActive(true);
            musicButtonBg.color = disabledColor;
        }
    }

    public void resumeGame()
    {
        // The coroutine's 0.3s realtime wait matches the fade tweens, so the overlay deactivates
        // after they finish; it uses realtime because timeScale may be 0 while paused.
        StartCoroutine(gameResume());

        iTween.ColorTo(gameObject, _colorArgs);
        iTween.MoveTo(buttonBase, _hideArgs);
    }

    public void debugResumeGame()
    {
        // Resumes and hides immediately, skipping the tweens and the 0.3s delay.
        controller.resumeGame();
        gameObject.SetActive(false);
    }

    private IEnumerator gameResume()
    {
        yield return new WaitForSecondsRealtime(.3f);

        if (controller != null)
            controller.resumeGame();

        gameObject.SetActive(false);

        // Move objects back
        for (int i = 0; i < objectsToHide.Count; i++)
        {
            var pos = objectsToHide[i].transform.position;
            objectsToHide[i].transform.position = new Vector3(pos.x + 1000, pos.y, pos.z);
        }
    }

    public void exitGame()
    {
        // Resumes first, so the fade and the delayed controller resume are already under way when
        // the exit to the menu is requested.
        resumeGame();
        GameData.Instance.exitToMenu();
        UnityEngine.Debug.Log("rowan--PauseScreenHandler");
    }

    public void toggleSounds()
    {
        GameData.Instance.setSoundOptions(!GameData.Instance.isSoundEnabled(), GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }

    public void toggleMusic()
    {
        GameData.Instance.setSoundOptions(GameData.Instance.isSoundEnabled(), !GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }
}
