using UnityEngine;

/// <summary>
/// wrapper around the typewriter, shows a text on a resizing base for a limited time
/// </summary>
public class IngameTextHandler : Typewriter
{
    public RectTransform textBase; //the background of the text showing up to show off
    private float _displayTime; //how long text will be displayed
    private float _showTime;    //time when the text will be shown
    private string _lastText;   //keep track of last set text


    public float displayTime = 7f;	//default display time of text
    protected override void Awake()
    {
        base.Awake();
        // Text already set in the scene is shown for the default displayTime.
        if (targetText && targetText.text.Length > 0)   //initial text display
        {
            showText(targetText.text);
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (textBase && textBase.gameObject.activeSelf)
        {
            if (targetText.text.Length > 0)
            {
                textBase.sizeDelta = new Vector2(targetText.GetComponent<RectTransform>().rect.width + 10, textBase.rect.height);
            }
            else //no text specified
            {
                textBase.sizeDelta = new Vector2(0, textBase.rect.height);
            }
        }

        // A _displayTime of 0 means no timeout, which is also set here so hiding runs only once.
        if (_displayTime > 0 && Time.time > _showTime + _displayTime)
        {
            _displayTime = 0;
            hideText();
        }
    }

    /// <summary>
    /// wrapper function for setting the text
    /// </summary>
    /// <param name="text"></param>
    public void setText(string text, bool typewriter = true)
    {
        //flag to check whether same text already displayed
        if (text == _lastText)
            if (typewriter)
                return;

        _lastText = text;

        base.setText(text);

        //display normal text
        if (typewriter == false)
            targetText.text = text;
    }

    /// <summary>
    /// show a given text for time in seconds
    /// </summary>
    /// <param name="text">text to show</param>
    /// <param name="time">how long to show</param>
    public void showText(string text, float time)
    {
        //flag to check whether same text already displayed
        if (text == _lastText && time == _displayTime)
            return;

        _lastText = text;
        _displayTime = time;
        _showTime = Time.time;

        //activate text base
        if (textBase)
        {
            textBase.gameObject.SetActive(true);
        }

        targetText.text = text;
        // Resets the typewriter so the new text is typed from the start.
        reset();
    }

    /// <summary>
    /// varient of show text that will also play a given sound
    /// </summary>
    /// <param name="text"></param>
    /// <param name="time"></param>
    /// <param name="soundToPlay"></param>
    public void showText(string text, float time, SoundIds soundToPlay)
    {
        AudioManager.Instance.playSound(soundToPlay);
        showText(text, time);
    }
    /// <summary>
    /// wrapper for showText with the default display time
    /// </summary>
    /// <param name="text"></param>
    public void showText(string text)
    {
        showText(text, displayTime);
    }
    /// <summary>
    /// text function with sound id param
    /// </summary>
    /// <param name="text"></param>
    /// <param name="soundToPlay"></param>
    public void showText(string text, SoundIds soundToPlay)
    {
        showText(text, displayTime, soundToPlay);
    }

    /// <summary>
    /// hide text again
    /// </summary>
    public void hideText()
    {
        // Clears _lastText too, so the next showText with the old text is not skipped.
        setText(string.Empty);

        if (textBase)
        {
            textBase.sizeDelta = new Vector2(0, textBase.rect.height);
            textBase.gameObject.SetActive(false);
        }
    }
}
