/*
 * Slides a text box in from the left and back out with iTween. Start parks the box one box-width
 * left of its anchor, hides it and builds the in and out tween settings once for reuse.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TextBoxHandler : MonoBehaviour
{
	public GameObject textBoxObj;
	public Button confirmButton;
	public Text textBoxText;

	private Hashtable _tipMoveInArgs = new Hashtable();
	private Hashtable _tipMoveOutArgs = new Hashtable();

	private void Start()
	{
		RectTransform boxTransform = textBoxObj.GetComponent<RectTransform>();
		Vector2 position = boxTransform.anchoredPosition;
		Rect boxRect = textBoxObj.GetComponent<RectTransform>().rect;
		// E.g. a 400-wide box starts at x = -400, the same x the move-out tween returns it to.
		position.x = -boxRect.width;
		boxTransform.anchoredPosition = position;

		_tipMoveInArgs.Add("easeType", iTween.EaseType.easeOutSine);
		_tipMoveInArgs.Add("x", 0);
		_tipMoveInArgs.Add("time", 0.3f);
		_tipMoveInArgs.Add("isrect", true);
		_tipMoveInArgs.Add("movetopath", false);

		_tipMoveOutArgs.Add("easeType", iTween.EaseType.easeInSine);
		_tipMoveOutArgs.Add("x", -textBoxObj.GetComponent<RectTransform>().rect.width);
		_tipMoveOutArgs.Add("time", 0.3f);
		_tipMoveOutArgs.Add("isrect", true);
		_tipMoveOutArgs.Add("movetopath", false);

		textBoxObj.SetActive(false);
		confirmButton.gameObject.SetActive(false);
	}

	private IEnumerator displayTextDelayed(string text)
	{
		yield return new WaitForSecondsRealtime(0.5f);

		textBoxText.text = Localizer.Instance.getLocalizedText(text);
		textBoxObj.SetActive(true);
		iTween.MoveTo(textBoxObj, _tipMoveInArgs);
	}

	public void dismissText()
	{
		// Moves the box off-screen but leaves it active.
		iTween.MoveTo(textBoxObj, _tipMoveOutArgs);
	}

	private void Update()
	{
	}
}
