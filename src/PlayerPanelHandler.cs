/*
 * Drives the options panel: on first start it syncs the blood slider with the saved setting and
 * hides a fixed set of grid buttons, and on every enable it refreshes the social login button, its
 * label and its hint from the current login and profile-sync state. The terms and restore handlers
 * check connectivity first. When online they open a page or restore purchases, and when offline
 * they show the same no-connection popup with a report-issue option. The blood setting is written
 * to GameData and saved on each change.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPanelHandler : MonoBehaviour {

	public UnityEngine.UI.Image facebookHint;
	public UnityEngine.UI.Text facebookHintText;

	public GameObject creditsPanel;

	public UnityEngine.UI.Button RestoreButton;
	public UnityEngine.UI.Button LoginToFacebookButton;
	public UnityEngine.UI.Text LoginToFacebookButtonText;

	public UnityEngine.UI.Slider BloodSlider;

	public LanguageSelectPopupHandler LanguageSelectPopupHandlerRef;

	public PopupHandler noConnectionPopup;
	private string IdPrefix = "PLAYER_STATS_QUOTE_";
	public ShopPurchaser RestoreButtonShopPurchaser;


	void Start ()
	{

		ShowRestoreButton();
		UpdateLoginToFacebookButtonText();
		// Passing the saved value back through ToggleBloodSetting sets the slider to 0 or 1 and
		// also writes and saves that same value again.
		ToggleBloodSetting(GameData.Instance.GetPlayerBloodVisible());
		HideAll ();
	}

	/// <summary>
	/// Runs each time the panel is shown, so the login label, hint and button reflect any login
	/// change made while the panel was hidden.
	/// </summary>
	void OnEnable()
	{	
		SWRVE.SendEvent ("menu.enterOptions");
		UpdateLoginToFacebookButtonText();
		UpdateFacebookHint();
		UpdateFacebookButton();

		// The options-visited flag is recorded only once the highest completed level is 4 or more;
		// opening the panel earlier leaves it unset.
		if (GameData.Instance.getHighestCompletedLevel () >= 4) {
			GameData.Instance.SetOptionsPanelVisited ();
		}

		IfSamsungAppDisableBloodButton ();

	}

	void IfSamsungAppDisableBloodButton(){
	}

	private void UpdateFacebookButton()
	{
		// Shown only when the SWIMManager instance exists and its profile sync is enabled; a
		// missing instance hides the button instead of throwing.
		this.LoginToFacebookButton.gameObject.SetActive( SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true);
	}

	/// <summary>
	/// With allowShow false the hint is always hidden; otherwise it needs a logged-out player and
	/// profile sync enabled, e.g. logged out with sync on shows it, logged in hides it.
	/// </summary>
	public void UpdateFacebookHint( bool allowShow = true )
	{
		// The hint text is localized only when a Localizer instance exists; without one the text
		// keeps whatever it held before.
		if (Localizer.Instance != null)
			this.facebookHintText.text = Localizer.text( "LOGIN_TO_FACEBOOK_HINT_2" );
		bool showHint = allowShow && FBManager.IsLoggedIn == false && SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true;
		this.facebookHint.gameObject.SetActive( showHint );
	}

	public void UpdateLoginToFacebookButtonText() {
		// The label follows the current login state: logged in gives the logout text, otherwise
		// the login text.
		if( FBManager.IsLoggedIn )
			this.LoginToFacebookButtonText.text = Localizer.text( "LOGOUT_FROM_FACEBOOK" );
		else
			this.LoginToFacebookButtonText.text = Localizer.text( "LOGIN_TO_FACEBOOK");
	}

	public void creditsPressed()
	{
		this.creditsPanel.SetActive( true );
	}

	public void termsOfServicePressed()
	{
		Debug.Log("sasa--PlayerPanelHandler--termsOfServicePressed");
		// Online, the policy page opens directly; offline, the no-connection popup below is shown
		// instead.
		if( InternetConnectionManager.Instance.isConnected() )
			Application.OpenURL( "http://support.studio.example/policies" );
		else
		{
			// The ErrorReporting component is fetched before the popup opens so the report
			// callback can use it when pressed.
			ErrorReporting ErrorReportingRef = noConnectionPopup.GetComponent<ErrorReporting>();

			// The Android back button is disabled and the popup's own back button is hidden, so
			// the popup is left through its buttons.
			noConnectionPopup.DisableAndroidBackButton();
			noConnectionPopup.ShowPopup( 
				Localizer.text( "SYS_NO_CONNECTION_TITLE" ).ToUpper(),
				Localizer.text( "SYS_NO_CONNECTION_MESSAGE" ).ToUpper() + "\n(error: 0.100.0)",
				"InternetConnectionCheckPopup",
				Localizer.text( "OK" ).ToUpper(),
				string.Empty,
				Localizer.text( "REPORT_ISSUE" ),
				string.Empty,
				false,
				true,
				false,
				new System.Action( () => {
					// This callback closes the popup itself, because automatic closing on button
					// clicks is turned off after ShowPopup.
					noConnectionPopup.ClosePopup();
				} ),
				null,
				new System.Action( () =>
					{
						// The reported code 0.100.0 matches the one printed in the message text.
						ErrorReportingRef.ReportIssue("0.100.0", string.Empty );
					} ) );
			// Set after ShowPopup, so pressing the report-issue button leaves the popup open.
			noConnectionPopup.AutoCloseOnButtonClick = false;
			noConnectionPopup.BackButton.gameObject.SetActive( false );
		}
	}

	public void RestorePressed(){
		Debug.Log("sasa--PlayerPanelHandler--RestorePressed=="+InternetConnectionManager.Instance.isConnected().ToString());
		if( InternetConnectionManager.Instance.isConnected() )
		{
			// Restoring is left to the assigned ShopPurchaser; this handler only gates it on
			// connectivity.
			RestoreButtonShopPurchaser.RestorePurchases();
		}
		else
		{
			// Offline, the same no-connection popup as in termsOfServicePressed is built, with the
			// same error code and report callback.
			ErrorReporting ErrorReportingRef = noConnectionPopup.GetComponent<ErrorReporting>();

			noConnectionPopup.DisableAndroidBackButton();
			noConnectionPopup.ShowPopup( 
				Localizer.text( "SYS_NO_CONNECTION_TITLE" ).ToUpper(),
				Localizer.text( "SYS_NO_CONNECTION_MESSAGE" ).ToUpper() + "\n(error: 0.100.0)",
				"InternetConnectionCheckPopup",
				Localizer.text( "OK" ).ToUpper(),
				string.Empty,
				Localizer.text( "REPORT_ISSUE" ),
				string.Empty,
				false,
				true,
				false,
				new System.Action( () => {
					noConnectionPopup.ClosePopup();
				} ),
				null,
				new System.Action( () =>
					{
						ErrorReportingRef.ReportIssue("0.100.0", string.Empty );
					} ) );
			noConnectionPopup.AutoCloseOnButtonClick = false;
			noConnectionPopup.BackButton.gameObject.SetActive( false );
		}



	}

	public void BloodSettingValueChanged(float value){
		// Any slider value above zero counts as visible, e.g. 0.3 turns blood on and 0 turns it
		// off; the setting is saved at once.
		GameData.Instance.SetPlayerBloodVisible (value > 0);
		GameData.Instance.savePlayerData();
	}

	/// <summary>
	/// Maps the boolean onto the slider's ends, 1 for on and 0 for off, then stores and saves it.
	/// </summary>
	public void ToggleBloodSetting(bool setting){
		if (setting)
			BloodSlider.value = 1;
		else
			BloodSlider.value = 0;
		GameData.Instance.SetPlayerBloodVisible (setting);
		GameData.Instance.savePlayerData();
	}

	public void ShowLanguagesPopup() {

		// The language list is generated before the popup is activated, so it is filled when it
		// first appears.
		LanguageSelectPopupHandlerRef.GenerateLanguages();
		LanguageSelectPopupHandlerRef.gameObject.SetActive( true );

		// While the popup is open the Android back button hides it; HideLanguagesPopup clears that
		// handler again.
		AndroidBackButtonManager.Instance.SetAndroidBackButton( HideLanguagesPopup );
	}

	private void HideLanguagesPopup( ) {

		LanguageSelectPopupHandlerRef.gameObject.SetActive( false );

		AndroidBackButtonManager.Instance.SetAndroidBackButton( null );
	}

	private void ShowRestoreButton( ) {
	}

	private void HideAll(){
		Debug.Log ("haha--设置界面隐藏按钮");
		// Each listed child is scaled to zero rather than deactivated, so it stays active but is
		// not drawn; if a path no longer matches, Find returns null and the line throws.
		transform.Find ("Content/AllButtons/ButtonsGrid/Support").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/ChangeName").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/Credits").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/Language").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/TermsOfService").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/LoginToFB").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/LoginToGooglePlay").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/GooglePlayAchievs").localScale = Vector3.zero;
		transform.Find ("Content/AllButtons/ButtonsGrid/TermsOfService (1)").localScale = Vector3.zero;
		transform.Find ("VersionInfo").localScale = Vector3.zero;
	}
}
