/*
 * Reveals a stored string on targetText a few characters per frame, at charsPerSecond. Text
 * written straight into targetText is noticed and restarted through setText. With a confirm
 * button, reveal halts after each '.' or '!' until confirmed is called, and once ten real-time
 * seconds have passed since setText it no longer halts. When every character is shown, isReady
 * turns true and onCompletionEnded fires once for that text.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// So this is the manual typewriter script.
/// Some sentences have 500 characters.
/// Most have 100.
/// We can slow it down here.
/// </summary>
public class Typewriter : MonoBehaviour
{
	public int charsPerSecond = 50;
	public Text targetText;
	public bool SoundEnabled;
	private string _oldText = string.Empty;
    // Callback method invoked after typewriter ended.
    public System.Action onCompletionEnded;
    [Tooltip("If set, we'll wait at the end of the sentence until confirmed() is called. Callback will be added to this button.")]
	public Button confirmButton;

	private float _sanityCheck;
	private bool _waiting;
	private bool _isReady;
	private float _charsPerFrame;
	private float _charsNow;

	protected virtual void Awake()
	{
		_waiting = true;
		_isReady = false;
		if (confirmButton != null)
		{
			confirmButton.onClick.AddListener(() => { confirmed(); });
			confirmButton.gameObject.SetActive(false);
		}
	}

	public virtual void setText(string text)
	{
		_oldText = text;
		targetText.text = string.Empty;
		_sanityCheck = Time.realtimeSinceStartup;
		_isReady = false;
		_charsNow = 0;
	}

	public bool isReady()
	{
		return _isReady;
	}

	public string getText()
	{
		return _oldText;
	}

	protected virtual void LateUpdate()
	{
		_charsPerFrame = Time.deltaTime * charsPerSecond;
		// If the shown text is not a prefix of the stored text, it was set from outside, so it
		// becomes the new full text and reveal starts over from empty.
		if (targetText.text.Length > 0)
		{
			if (_oldText.Length < targetText.text.Length
				|| _oldText.Substring(0, targetText.text.Length) != targetText.text)
			{
				setText(targetText.text);
			}
		}

		if (!_isReady)
		{
			// The prefix check above guarantees that equal lengths mean the whole text is shown.
			if (_oldText.Length != targetText.text.Length)
			{
				if (confirmButton != null)
				{
					confirmButton.gameObject.SetActive(true);
				}
				// Reveal halts only when a button exists, something is already shown, the last
				// shown character ends a sentence, and no confirmation came since the last step.
				if (confirmButton == null
					|| targetText.text.Length == 0
					|| (targetText.text[targetText.text.Length - 1] != '.'
					 && targetText.text[targetText.text.Length - 1] != '!')
					 || !_waiting) // If I didn't press yet.
				{
					_charsNow += _charsPerFrame;
					// At 50 per second and 60 frames per second, about 0.83 is added each frame,
					// so roughly one character appears per frame.
					int charNumber = Mathf.RoundToInt(_charsNow);
					if (charNumber > _oldText.Length)
					{
						targetText.text = _oldText.Substring(0, _oldText.Length);
					}
					else
					{
						targetText.text = _oldText.Substring(0, charNumber);
						if (SoundEnabled)
						{
							AudioManager.Instance.playSound(SoundIds.SOUND_TYPEWRITER);
						}
					}

					// Setting this again after each step means one confirmation lets reveal pass
					// only the stop it was pressed at.
					_waiting = true;
				}
			}
			else
			{
				_isReady = true;
                
                // invoke callback
                if (onCompletionEnded != null) {
                    onCompletionEnded();
                }

                if (confirmButton != null)
				{
					confirmButton.gameObject.SetActive(false);
				}
			}
		}

		// _sanityCheck is the time of the last setText. Once ten seconds have passed, this clears
		// _waiting every frame, so sentence stops no longer hold.
		if (Time.realtimeSinceStartup - _sanityCheck > 10)
		{
			// Something is taking too long. Let's not wait anymore.
			_waiting = false;
		}
	}

	public void reset()
	{
		_oldText = string.Empty;
	}
	
	public void confirmed()
	{
		_waiting = false;
		if (targetText.text[targetText.text.Length - 1] != '.'
			&& targetText.text[targetText.text.Length - 1] != '!')
		{
			// The reveal jumps to whichever of '.' or '!' comes first after the shown text, and
			// includes that character.
			int nextCutOff = _oldText.IndexOf('.', targetText.text.Length);
			int nextCutOff2 = _oldText.IndexOf('!', targetText.text.Length);
			if (nextCutOff == -1 || (nextCutOff2 != -1 && nextCutOff2 < nextCutOff))
			{
				nextCutOff = nextCutOff2;
			}
			targetText.text = _oldText.Substring(0, nextCutOff+1);
			// Taking the maximum keeps the counter from dropping back below the text just jumped
			// to.
			_charsNow = Mathf.Max(_charsNow, targetText.text.Length);
		}
	}
}
