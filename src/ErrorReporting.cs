/*
 * Adds a report action to a popup for an error code. With a connection and a configured report
 * URL, it posts a Base64 block of device and account details; otherwise it rewrites the popup so
 * the player can copy that block to the clipboard. ReportIssue stores the code and extra data that
 * BuildReportData reads later, so the post and the clipboard copy carry the same fields. A
 * successful post greys out the popup's additional button and saves its prior look for OnDisable
 * to restore. A failed post falls back to the clipboard layout, whose Close button restores the
 * popup's original text and OK action.
 */
using UnityEngine;
using UnityEngine.UI;
using Swim.Social;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using SwrveUnity;

[RequireComponent(typeof(PopupHandler))]
public class ErrorReporting : MonoBehaviour
{
	public Sprite DisabledButtonSourceImage;
	private PopupHandler PopupHandlerRef;

	/// <summary>
	/// Set only after a successful post; OnDisable restores the button's saved look only while this
	/// is true, then clears it for the next showing.
	/// </summary>
	private bool HasBeenReported = false;

	/// <summary>
	/// Captured by ChangePopup just before it overwrites the popup, and put back by
	/// ChangePopupBack.
	/// </summary>
	private System.Action OriginalOkButtonAction;
	private string OriginalPopupText = string.Empty;
	private string OriginalOkButtonText = string.Empty;

	/// <summary>
	/// Captured in DataPost immediately before each value is greyed out, so OnDisable can undo
	/// exactly those changes.
	/// </summary>
	private Color OriginalAdditionalButtonImageComponentColor;
	private Sprite OriginalDisabledButtonTopImageSourceImage;

	private Color OriginalAdditionalButtonTextColor;

	private string ErrorCodeToReport = string.Empty;
	private string AdditionalDataToReport = string.Empty;

	private void OnEnable()
	{
		PopupHandlerRef = this.GetComponent<PopupHandler>();
	}

	private void OnDisable()
	{
		if(PopupHandlerRef.AdditionalButton != null &&
		HasBeenReported)
		{
			PopupHandlerRef.AdditionalButton.interactable = true;

			PopupHandlerRef.AdditionalButton.GetComponent<Image>().color = OriginalAdditionalButtonImageComponentColor;
			PopupHandlerRef.AdditionalButtonImage.sprite = OriginalDisabledButtonTopImageSourceImage;
			PopupHandlerRef.AdditionalButton.GetComponent<Image>().enabled = true;
			PopupHandlerRef.AdditionalButtonText.color = OriginalAdditionalButtonTextColor;
		}

		HasBeenReported = false;
	}

	public void ReportIssue(string ErrorCode, string AdditionalData = "")
	{
		// An empty error code or a missing handler makes the call do nothing, leaving the popup
		// untouched.
		if(PopupHandlerRef != null &&
		ErrorCode != string.Empty)
		{
			ErrorCodeToReport = ErrorCode;
			AdditionalDataToReport = AdditionalData;

			// An empty URL from this attribute means posting is not configured, which sends the
			// player to the clipboard layout even when online.
			var SendReportAttribute = SWRVE.GetResourceAttribute<string>("ErrorHandling", "BlockReportURL", string.Empty);

			var HasInternet = InternetConnectionManager.Instance.isConnected();
			if(HasInternet &&
			SendReportAttribute != string.Empty)
			{
				// The button is locked while the request runs so a second tap cannot start another
				// post.
				PopupHandlerRef.AdditionalButton.interactable = false;

				PopupHandlerRef.AdditionalButtonText.text = "PLEASE WAIT...";

				StartCoroutine(DataPost(SendReportAttribute, BuildReportData()));
			}
			else
			{
				ChangePopup();
			}
		}
	}

	private IEnumerator DataPost(string url, string ReportData)
	{
		Dictionary<string, string> customHeaders = new Dictionary<string, string>();
		customHeaders.Add("Content-Type", "text/plain;charset=UTF-8");

		var Request = CrossPlatformUtils.MakeRequest(url, "POST", Encoding.UTF8.GetBytes(ReportData), customHeaders);
		yield return Request.SendWebRequest();

		// On failure the button is unlocked and the popup switches to the copy-to-clipboard layout
		// instead.
		if(Request.isNetworkError || Request.isHttpError)
		{
			PopupHandlerRef.AdditionalButton.interactable = true;
			ChangePopup();
		}
		else
		{
			PopupHandlerRef.AdditionalButtonText.text = "REPORT SENT";

			PopupHandlerRef.AdditionalButtonImage.color = Color.grey;

			OriginalAdditionalButtonImageComponentColor = PopupHandlerRef.AdditionalButton.GetComponent<Image>().color;
			OriginalDisabledButtonTopImageSourceImage = PopupHandlerRef.AdditionalButtonImage.sprite;

			PopupHandlerRef.AdditionalButton.GetComponent<Image>().enabled = false;
			PopupHandlerRef.AdditionalButton.GetComponent<Image>().color = Color.grey;
			PopupHandlerRef.AdditionalButtonImage.sprite = DisabledButtonSourceImage;

			OriginalAdditionalButtonTextColor = PopupHandlerRef.AdditionalButtonText.color;
			PopupHandlerRef.AdditionalButtonText.color = Color.grey;

			HasBeenReported = true;
		}
	}

	private void HideAdditionalButton()
	{
		PopupHandlerRef.AdditionalButton.gameObject.SetActive(false);
	}

	private void ChangePopup()
	{
		// Re-enabled because the post path may have locked it before failing.
		PopupHandlerRef.AdditionalButton.interactable = true;

		//Save original data
		OriginalOkButtonText 	= PopupHandlerRef.OkButtonText.text;
		OriginalOkButtonAction	= PopupHandlerRef.GetOnOkAction();
		OriginalPopupText 		= PopupHandlerRef.PopupText.text;


		//Change popup to another thing
		PopupHandlerRef.AdditionalButtonText.text 	= Localizer.text("COPY_TO_CLIPBOARD").ToUpper();
		PopupHandlerRef.PopupText.text 				= Localizer.text("PLEASE_COPY_RECORD").ToUpper();
		PopupHandlerRef.OkButtonText.text 			= "CLOSE".ToUpper();

		// OK now restores the original popup, while the additional button copies the report.
		PopupHandlerRef.SetOnOkAction(ChangePopupBack);
		PopupHandlerRef.SetOnAdditionalAction(() => 
		{
			CopyToClipBoard();
		});
	}

	private void ChangePopupBack()
	{
		PopupHandlerRef.OkButtonText.text 	= OriginalOkButtonText;
		PopupHandlerRef.SetOnOkAction(OriginalOkButtonAction);

		// The restored text is uppercased, so it may differ in case from what was saved.
		PopupHandlerRef.PopupText.text 		= OriginalPopupText.ToUpper();
		PopupHandlerRef.AdditionalButton.gameObject.SetActive(false);
	}

	private void CopyToClipBoard()
	{
		TextEditor textEditorForCopying = new TextEditor();
		textEditorForCopying.text = BuildReportData();

		textEditorForCopying.SelectAll();
		textEditorForCopying.Copy();

		textEditorForCopying = null;
	}

	/// <summary>
	/// Builds newline-terminated key=value lines, e.g. an error code E1 adds "ec=E1\n". The
	/// SDK-dependent lines are skipped when their instance is null, and the device model is
	/// URL-escaped. The whole text is then Base64-encoded from UTF-8.
	/// </summary>
	private string BuildReportData()
	{
		var Data = string.Empty;
		if(SocialSDK.Instance != null)
		{
			Data += string.Format("appid={0}\n", SocialSDK.Instance.AppID);
		}

		Data += string.Format("gv={0}\n", Application.version);
		Data += string.Format("ec={0}\n", ErrorCodeToReport);

		if(SocialSDK.Instance != null)
		{
			Data += string.Format("aid={0}\n", SocialSDK.Instance.AccountID);
			Data += string.Format("did={0}\n", SocialSDK.Instance.DeviceID);
			Data += string.Format("cc={0}\n", SocialSDK.Instance.CountryCode);
		}

		if(SwrveComponent.Instance != null)
		{
			Data += string.Format("sid={0}\n", SwrveComponent.Instance.SDK.UserId);
		}

		Data += string.Format("dm={0}\n", WWW.EscapeURL(SystemInfo.deviceModel.Trim()));
		Data += string.Format("osn={0}\n", "android");
		Data += string.Format("osv={0}\n", SystemInfo.operatingSystem);

		if(AdditionalDataToReport != string.Empty)
		{
			Data += string.Format("det={0}\n", AdditionalDataToReport);
		}

		return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Data));
	}
}
