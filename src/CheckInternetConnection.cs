/*
 * Polls each frame and calls showPopup while background checking is on, a connection check has
 * completed, no connection is reported and maintenance mode is off.
 */
using System;
using UnityEngine;

public class CheckInternetConnection : MonoBehaviour
{
    public PopupHandler noConnectionPopup;
    public bool showNoConnectionPopup = false;

    bool _showNativePopup;

    public bool checkConnectionInTheBackground = true;

    bool _needToSendConnectionOffEvent = true;

    void Start()
    {
        // Reads the native-popup flag from a resource attribute, defaulting to false.
        _showNativePopup = SWRVE.GetResourceAttribute<bool>("InternetConnectionPopup", "ShowNativePopup", false);
    }

    void Update()
    {
        // True on every frame while disconnected, so showPopup is called repeatedly.
        if (checkConnectionInTheBackground && InternetConnectionManager.Instance.wasConnectionChecked() &&
            !InternetConnectionManager.Instance.isConnected()
            && !SWIMManager.Instance.IsSwimInMaintenanceMode)
        {
            showPopup();
        }

        if (!_needToSendConnectionOffEvent)
        {
            if (InternetConnectionManager.Instance.isConnected())
            {
                _needToSendConnectionOffEvent = true;
            }
        }
    }

    public bool showPopup(Action retryDelegate = null)
    {
        return false;
    }
}
