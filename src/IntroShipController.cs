/*
 * Plays the intro: a typewriter shows up to four localized texts, and each finished one is cloned,
 * faded and pushed upward before the next one types. Once rotation is activated, the object orbits
 * ParentObj, a beacon spawns after beaconDelay and flies to ParentObj, and after EndIntroDelay the
 * screen fades to black. A double tap through skipIntro jumps to that fade, which starts the first
 * level two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;

public class IntroShipController : MonoBehaviour {

	public GameObject ParentObj;
	public GameObject beaconEffect;

	public GameObject Fader;

	public Vector3 speed = new Vector3(0, 40, 0);
	public float beaconDelay = 1;
	public float beaconSpeed = 10;
	public float EndIntroDelay = 0.5f;

	public Typewriter introTypewriter;
	public List<GameObject> AllIntroTexts;
	private int currentIntText = 1;

	private GameObject beacon;
	private bool Rotate;
	private bool BeaconEffect;
	private bool fadeToBlack;
	private bool transitionStarted;
	private float fade;

	public Text skipIntroText;
	private float _skipIntroStamp;
	private Hashtable _introArgs;
	private bool TextCloned;

	void Start(){
		skipIntroText.gameObject.SetActive(false);
		_introArgs = new Hashtable() {
			{"easeType", iTween.EaseType.linear},
			{"a", 0},
			{"time", 0.3f}
		};
		introTypewriter.setText(Localizer.Instance.getLocalizedText("INTRO_TEXT_" + currentIntText.ToString()));

		introTypewriter.onCompletionEnded = () => { IntroTextCompleted(); };
	}

	private void MoveAllClonedTexts()
	{
		for (int i = 0; i < AllIntroTexts.Count; i++)
		{
			iTween.MoveTo(AllIntroTexts[i], AllIntroTexts[i].transform.position + Vector3.up * 75, 5);
		}
	}

	private void IntroTextCompleted()
	{
		if (!TextCloned)
		{
			if(currentIntText < 4)
			{
				// The clone keeps its world position under the same parent, and its Typewriter is
				// disabled so only the original keeps typing.
				GameObject textClone = Instantiate(introTypewriter.gameObject, introTypewriter.gameObject.transform.parent, true);
				textClone.GetComponent<Typewriter>().enabled = false;
				AllIntroTexts.Add(textClone);
				introTypewriter.setText(string.Empty);

				iTween.FadeTo(textClone, 0, 6.25f);

				MoveAllClonedTexts();
				
				// After this 2.2 second pause with the typewriter left empty, setNextText types
				// the next text.
				Invoke("setNextText", 2.2f); 
			}
			else
			{
				// On the fourth text nothing is cloned; the typewriter itself fades, and
				// TextCloned is never cleared again.
				iTween.FadeTo(introTypewriter.gameObject, 0, 6.25f);
			}
			TextCloned = true;
		}
	}

	private void setNextText()
	{
		if (++currentIntText <= 4)
		{
			introTypewriter.setText(Localizer.Instance.getLocalizedText("INTRO_TEXT_" + currentIntText.ToString()));
			TextCloned = false;
		}
	}

	void ActivateRotation(){
		GetComponent<Animator>().enabled = false;
		Rotate = true;
		StartCoroutine("DeployBeacon", beaconDelay);
	}

	IEnumerator DeployBeacon(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		beacon = (GameObject)Instantiate(beaconEffect, transform.position, Quaternion.identity);
		BeaconEffect = true;
		StartCoroutine("EndIntro", EndIntroDelay);
	}

	IEnumerator EndIntro(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		fadeToBlack = true;
	}

	public void skipIntro() {
        skipIntroText.gameObject.SetActive(true);
        // A first tap only shows the prompt and stamps the time; a tap more than half a second
        // later ends the intro, unless hideIntroTap has already reset the stamp after three real
        // seconds.
        if (_skipIntroStamp <= 0) {
			_skipIntroStamp = Time.time;
			skipIntroText.color = Color.white;
			iTween.ColorFrom(skipIntroText.gameObject, _introArgs);
			StartCoroutine(hideIntroTap());
		}
		if (_skipIntroStamp > 0 && Time.time - _skipIntroStamp > 0.5f) {
			SWRVE.SendEvent("menu.skipScreen");
			SWRVE.SendUserAttributes();
			skipIntroText.gameObject.SetActive(false);
			StartCoroutine(EndIntro(0f));
		}
	}

	IEnumerator hideIntroTap() {
		yield return new WaitForSecondsRealtime(3f);
		_skipIntroStamp = -1f;
		iTween.ColorTo(skipIntroText.gameObject, _introArgs);
    }

	// Update is called once per frame
	void Update () {
		if (Rotate) {
			// RotateAround turns by -2 degrees per second; speed only sets the axis direction, so
			// its length does not change the rate.
			transform.RotateAround (ParentObj.transform.position, speed, -2 * Time.deltaTime);
		}

		if (BeaconEffect) {
			beacon.transform.position = Vector3.MoveTowards (beacon.transform.position, ParentObj.transform.position, beaconSpeed * Time.deltaTime);
		}

		if (fadeToBlack) {
			fade += Time.deltaTime;
			Fader.GetComponent<Image> ().color = new Vector4 (0, 0, 0, fade);

			// EndIntro can be reached from both the beacon and a skip, so this flag keeps the
			// level start to a single coroutine.
			if(!transitionStarted)
			{
				StartCoroutine(StartFirstLevel());
				transitionStarted = true;
			}
		}
	}

	private IEnumerator StartFirstLevel()
	{
		yield return new WaitForSeconds(2f);

		SWRVE.SendEvent("tutorial.startTutorial");
		SWRVE.SendUserAttributes();

		GameData.Instance.startFirstLevel();
	}
}
