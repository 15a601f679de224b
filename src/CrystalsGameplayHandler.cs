using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each crystal slot stores the amount it gave, so a slot counts as collected when its stored
/// amount is above zero.
/// </summary>
public class CrystalsGameplayHandler : CurrencyGameplayHandler
{
    public Image crystalsTween;	//prefab for crystals counter tween
	private Hashtable _crystalsTweenArgs;    //tweening arguments for crystals tween
	/// <summary>
	/// Indexed by crystal ID 0..3; an ID outside that range throws IndexOutOfRangeException.
	/// </summary>
	private int[] _crystalsCollected = new int[4];  //keep track whether a certain crystal has been collected
	protected int _crystalsCount;   //counter for number of crystals collected so far
    private IEnumerator _crystalsTweenCoroutine;    //keeping track of tween coroutine

    // Use this for initialization
    void Start()
    {
		_crystalsCount = 0;	//initialize counter
		countText.text = "0";

        crystalsTween.gameObject.SetActive(false);  //prefab is disabled to hide it

		for (int i=0; i<_crystalsCollected.Length; ++i)  
			_crystalsCollected[i] = 0; //initialize array to 0 = not obtained

        // Init must run before the counter icon position is read, because it moves the counter to
        // its hidden anchored position first.
        Init();

        //create tween arguments for crystalsTween
        _crystalsTweenArgs = createMoveTweenHash(counter.transform.Find("Icon").transform.position, "onCrystalsTweenComplete");
    }

    /// <summary>
    /// boolean to check whether a certain crystal of ID is collected
    /// </summary>
    /// <param name="crystalsId"></param>
    /// <returns></returns>
    public bool isCrystalsCollected(int crystalsId)
	{
		// A crystal collected with an amount of 0 or less reads as not collected.
		return (_crystalsCollected[crystalsId] > 0);
	}

	/// <summary>
	/// Tween for crystals at a given world position, counter will increment by given amount.
	/// </summary>
	/// <param name="position"></param>
	/// <param name="crystalsAmount"></param>
	public void tweenCrystals(Vector3 position, int crystalsAmount, int crystalsId)
    {
		// A pending hide coroutine is stopped so the counter does not slide away while a new
		// crystal is flying in.
		if (_crystalsTweenCoroutine != null)
        {
            StopCoroutine(_crystalsTweenCoroutine);
            _crystalsTweenCoroutine = null;
        }		

		//keep track of crystals count
		_crystalsCollected[crystalsId] = crystalsAmount;
		// Collecting the same ID twice adds to the running count again but overwrites the slot, so
		// the count and the slot sum can differ.
		_crystalsCount += crystalsAmount;

        //activate tween
        crystalsTween.gameObject.SetActive(true);

        //show associated counter
        ShowCurrencyCounter();

        //convert world position to viewport in relation to main camera, then convert into a world position in relation to the ui camera
		Vector3 viewportPos = CameraMain.main.WorldToViewportPoint(position);
		// Main-camera viewport coordinates are reused on the UI camera, so the crystal appears at
		// the same screen spot over the game view.
		crystalsTween.transform.position = LevelController.Instance.uiCamera.ViewportToWorldPoint(viewportPos);
        crystalsTween.transform.localScale = Vector3.one;

        //start scaling, makes it look more like popping out of the box
        iTween.ScaleFrom(crystalsTween.gameObject, Vector3.zero, _tweenDelay);

        //start tween
        iTween.MoveTo(crystalsTween.gameObject, _crystalsTweenArgs);
	}


    /// <summary>
    /// will take care of updating the display count and set to hide after delayedHideCurrencyCounter completed
    /// </summary>
    private void onCrystalsTweenComplete()
    {
		//update counter text
		countText.text = "" + _crystalsCount;	

        //give counter a little bounce
		counter.transform.localScale = Vector3.one;
		iTween.ScaleFrom(counter.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.25f);

        //deactivate crystalsTween game object to hide it
        crystalsTween.gameObject.SetActive(false);

        //start coroutine to hide currency ocunter after 3 seconds
        _crystalsTweenCoroutine = delayedHideCurrencyCounter();
        // The coroutine is kept so a following tweenCrystals call can cancel this hide.
        StartCoroutine(_crystalsTweenCoroutine);
    }

    /// <summary>
    /// Pushes every collected slot into the saved game data; calling it twice adds the amounts
    /// twice.
    /// </summary>
    public void AddCrystalsIfCollected()
    {
		// The 4 here has to match the length of _crystalsCollected.
		for (int index=0; index<4; ++index) //4 = 4 crystals per level
		{
			if(isCrystalsCollected(index) == true)	//if crystals is collected, def only once per level
			{
				GameData.Instance.addCrystals(_crystalsCollected[index], "Gameplay");  //add to total crystals count
				GameData.Instance.setCrystalsCollected(GameData.Instance.getSessionLevel(), index); //add to collected crystals location
			}
		}
    }
}
