/*
 * While enabled, registers the panel on the window stack and routes the Android back button to
 * close it, undoing both on disable; it also fills an optional text with three account and device
 * identifiers.
 */
using Swim.Social;
using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : MonoBehaviour
{
    public Text UserDeviceSwrveIdTextRef;

    void OnEnable()
    {
        GameData.Instance.pushWindowOnStack(gameObject);

        GameData.Instance.setAndroidBackButtonAction(() =>
        {
            gameObject.SetActive(false);
        });

        if (UserDeviceSwrveIdTextRef != null)
        {
            UserDeviceSwrveIdTextRef.text = string.Format("ID: {0}/{1}/{2}", SWIMManager.Instance.GetAccountId(),
                                                    SocialSDK.Instance.DeviceID, SwrveComponent.Instance.SDK.AppId);
        }
    }

    void OnDisable()
    {
        if (GameData.Instance)
        {
            GameData.Instance.setAndroidBackButtonAction(null);
            GameData.Instance.popLastWindowFromStack();
        }
    }
}
