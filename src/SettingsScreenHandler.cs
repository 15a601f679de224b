/*
 * Drives a settings overlay that slides and fades in and out. init runs once and caches the
 * original button and dimmer colours. It also builds two tween argument tables. Opening uses them
 * as from-values and closing as to-values, so both directions share the same clear colour, x
 * offset of -250 and 0.3 s duration. The sound and music toggles write their state to GameData,
 * then repaint the button images from it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SettingsScreenHandler : MonoBehaviour
{
    public Image soundDisabledImage;
    public Image musicDisabledImage;
    public Image soundButtonBg;
    public Image musicButtonBg;
    public Image dimmerImage;
    public Color disabledColor;
    public GameObject buttonBase;
    public Text syncStateText;
    private const string FACEBOOK_ADDRESS = "http://www.facebook.com";
    private const string TWITTER_ADDRESS = "http://www.twitter.com";

    bool _initDone;
    Color _soundBgColor;
    Color _musicBgColor;
    Color _dimmerColor;
    Hashtable _colorArgs;
    Hashtable _hideArgs;
    bool _isOpen;

    void Start()
    {
        init();

        // Start runs only on first activation, so if openSettings activated the object first,
        // _isOpen keeps it visible.
        if (!_isOpen)
        {
            gameObject.SetActive(false);
        }
    }
    
    private void init()
    {
        if (!_initDone)
        {
            _initDone = true;

            _soundBgColor = soundButtonBg.color;
            _musicBgColor = musicButtonBg.color;
            _dimmerColor = dimmerImage.color;
            _colorArgs = new Hashtable() {
                { "easeType",   iTween.EaseType.easeOutSine },
                { "color",      Color.clear},
                { "time",       0.3f },
                { "isrect",     true},
                { "movetopath", false },
                { "ignoretimescale", true },
                { "includechildren", false }
            };


            _hideArgs = new Hashtable() {
                { "easeType",   iTween.EaseType.easeOutSine },
                { "x",          -250 },
                { "time",       0.3f },
                { "isrect",     true },
                { "movetopath", false },
                { "ignoretimescale", true }
            };
        }
    }

    public void openSettings()
    {
        // Requiring the object to be inactive means an open during the 0.3 s close tween is
        // ignored until hideOnComplete deactivates it.
        if (!_isOpen && !gameObject.activeSelf)
        {
            _isOpen = true;
            // The object may be opened before Start ever ran, so initialisation is also triggered
            // here.
            init();

            Debug.Log("dev--SettingsScreenHandler--openSettings");

            gameObject.SetActive(true);

            setButtonImageStates();
            // The close tween leaves the dimmer clear, so its cached colour is restored before
            // fading in again.
            dimmerImage.color = _dimmerColor;
            
            RectTransform rt = buttonBase.GetComponent<RectTransform>();
            // The button base is placed at half its width before MoveFrom slides it in from x
            // -250.
            rt.anchoredPosition = new Vector2(rt.rect.width / 2f, rt.anchoredPosition.y);
            
            iTween.ColorFrom(this.gameObject, _colorArgs);
            iTween.MoveFrom(buttonBase, _hideArgs);
        }
    }

    public void setButtonImageStates()
    {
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

    public void openFacebook()
    {
        Application.OpenURL(FACEBOOK_ADDRESS);
    }

    public void openTwitter()
    {
        Application.OpenURL(TWITTER_ADDRESS);
    }

    public void closeSettings()
    {
        if (_isOpen)
        {
            _isOpen = false;
            iTween.ColorTo(this.gameObject, _colorArgs);
            iTween.MoveTo(buttonBase, _hideArgs);
            // The wait uses the same 0.3 s from the table in real time, matching the tweens'
            // ignoretimescale.
            StartCoroutine(hideOnComplete((float)_hideArgs["time"]));
        }
    }

    IEnumerator hideOnComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        this.gameObject.SetActive(false);
    }

    public void toggleSounds()
    {
        // Only the sound flag is flipped; the current music setting is passed back unchanged, and
        // toggleMusic does the reverse.
        GameData.Instance.setSoundOptions(!GameData.Instance.isSoundEnabled(), GameData.Instance.isMusicEnabled());
        setButtonImageStates();
        return;
    }

    public void toggleMusic()
    {
        GameData.Instance.setSoundOptions(GameData.Instance.isSoundEnabled(), !GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }
}
