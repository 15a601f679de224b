/*
 * Opens the data privacy page when online. Otherwise it shows a no-connection popup whose OK
 * button closes it and whose report button files an issue under the same 0.100.0 code shown in the
 * message.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class DataPrivacyUnityClicked : MonoBehaviour
{
    public DataPrivacyButton DPButton;
    public PopupHandler noConnectionPopup;

    public void DataPrivacyUnityButtonClicked()
    {
        if (InternetConnectionManager.Instance.isConnected())
        {
            DPButton.OpenDataPrivacyUrl();
            return;
        }

        var ErrorReportingRef = noConnectionPopup.GetComponent<ErrorReporting>();

        Debug.Log("nora--DataPrivacyUnityClicked--DataPrivacyUnityButtonClicker");
        noConnectionPopup.DisableAndroidBackButton();
        noConnectionPopup.ShowPopup(Localizer.text("SYS_NO_CONNECTION_TITLE").ToUpper(), Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 0.100.0)", "InternetConnectionCheckPopup", Localizer.text("OK").ToUpper(), string.Empty, Localizer.text("REPORT_ISSUE"), string.Empty, false, true, false, () =>
        {
            noConnectionPopup.ClosePopup();

        }, null, () =>
        {
            ErrorReportingRef.ReportIssue("0.100.0", string.Empty);
        });
        // Set after ShowPopup so that a button press does not close the popup by itself. The
        // Android back button and the on-screen back button are both disabled as well.
        noConnectionPopup.AutoCloseOnButtonClick = false;
        noConnectionPopup.BackButton.gameObject.SetActive(false);
    }
}
