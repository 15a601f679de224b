/*
 * Rate-us popup that springs in from 2.5 times its scale and routes the Android back button to its
 * close path; rating or closing marks it as seen and saves.
 */
using UnityEngine;

public class RateUsPopupHandler : MonoBehaviour {
    
    public GameObject PopupContainer;

    protected virtual void OnEnable()
    {
		GameData.Instance.setAndroidBackButtonAction( closePopup );
        iTween.ScaleFrom(gameObject, iTween.Hash("easeType", iTween.EaseType.spring, "scale", new Vector3(2.5f,2.5f,2.5f), "time", 0.25f, "islocal", true, "movetopath", false));            
    }

	private void OnDisable()
	{
		GameData.Instance.setAndroidBackButtonAction( null );
	}

	public void RateUsButtonClicked()
	{
		Application.OpenURL( GameData.GetStoreGameURL() );
		closePopup();
	}

	public void CloseButtonClicked()
	{
		closePopup();
	}

	private void closePopup()
	{
		// Marked seen whether the player rated or dismissed it.
		GameData.Instance.SawRateUsPopup = true;
		GameData.Instance.savePlayerData();
		this.PopupContainer.SetActive( false );
	}
}
