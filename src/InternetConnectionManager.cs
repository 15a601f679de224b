using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System;

using Swim;
using Swim.Social;

/// <summary>
/// Singleton that polls for connectivity on a timer; isConnected() stays false until at least one
/// check has finished, even though the flags start out true.
/// </summary>
public class InternetConnectionManager : MonoBehaviour {
    //private variables
    private static InternetConnectionManager _instance;
    private float _connectionCheckTime;
    private bool _internetReachability;
    private bool _isConnected;
    private bool _connectionChecked;
    private bool _checkConnectionRunning;

    //variables exposed in the inspector
    public float connectionCheckInterval = 5f;
    public float ingameConnectionCheckInterval = 15f;

    public float pingTimeOutInSecounds = 1f;

    public string[] pingUrlList = {"google-public-dns-a.google.com", "www.ebay.com", "facebook.com"};
    public string[] androidPingUrlList = { "facebook.com", "live.com", "time.is", "en.wikipedia.org/wiki/Blebleble" };

    public float _connectionCheckInterval = 5f;

    // Public propertys
    public static InternetConnectionManager Instance {
        get {
            if(_instance) {
                return _instance;
            } else {
                return null;
            }
        }
    }

    // 1. Awake gets called
    //	immediately after all objects are initialized.
    //	Use this for initialization which is required to happen before normal game operation.
    void Awake() {
        // The first instance survives scene loads and later copies destroy themselves. Note that
        // the ingame/menu interval below is still set on the surviving instance, so loading a
        // scene with a LevelController switches it to the ingame interval.
        if (! _instance) {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }

        //check if ingame or not
        if (GameObject.Find("LevelController")) {
            Instance.setCheckConnectionInterval(ingameConnectionCheckInterval);
        } else {
            Instance.setCheckConnectionInterval(connectionCheckInterval);
        }
    }

    // 2. Start gets called after ALL awake calls have finished.
    //		Use this to access other unity objects if required (that were initialized in other Awake calls)
    //		Use this for initialization which is either optional or not immediately require by other classes.
    void Start() {
        ConsoleCommandManager.RegisterConsoleCommand("net", netCmd, "display information about connection");

        // The first poll runs about one second after start, not at once.
        _connectionCheckTime = Time.time + 1f;
        _checkConnectionRunning = false;
        _connectionChecked = false;
        // Start optimistic, so nothing reads as offline before the first check sets
        // _connectionChecked.
        _internetReachability = true;
        _isConnected = true;
    }

    // 4. Update gets called once per frame (depending on FPS it gets updated more or less often)
    void Update() {
        if (Time.time >= _connectionCheckTime) {
            // Schedule the next poll before checking, so a long check cannot trigger a poll every
            // frame.
            _connectionCheckTime = Time.time + _connectionCheckInterval;

            //Application.internetReachability === 0: Not reachable
            //Application.internetReachability === 1:   By carrier data network
            //Application.internetReachability === 2:   By local area network
            if (Application.internetReachability == NetworkReachability.NotReachable ) {
                _internetReachability = false;
                // With no network, the result is known without asking the backend, so it counts as
                // checked.
                _connectionChecked = true;
                _isConnected = false;
            } else {
                _internetReachability = true;
            }
                
            // Only one checkConnection coroutine runs at a time; polls that fall due while one is
            // running are dropped.
            if (_internetReachability && !_checkConnectionRunning) {
                //start connection check
                StartCoroutine(checkConnection(null, null));
            }
        }
    }

    public bool getInternetReachability() {
        return _internetReachability;
    }

    public void setCheckConnectionInterval(float checkIntervalInSeconds) {
        _connectionCheckInterval = checkIntervalInSeconds;
    }

    /// <summary>
    /// Both flags are needed: _isConnected alone is true before any check has run.
    /// </summary>
    public bool isConnected() {
        return _isConnected && _connectionChecked;
    }

    public bool wasConnectionChecked() {
        return _connectionChecked;
    }

    /// <summary>
    /// Makes the next Update poll due after the delay and marks the state unchecked, so
    /// isConnected() reports false until that check finishes.
    /// </summary>
    public void forceCheckConnection(float delay = 0f) {
        _connectionCheckTime = Time.time + delay;
        _connectionChecked = false;
    }

    /// <summary>
    /// Waits until the social SDK has left any connecting state, then sets _isConnected and calls
    /// at most one of the two callbacks. With no SDK instance the device counts as connected.
    /// </summary>
    public IEnumerator checkConnection(System.Action isOnlineAction = null, System.Action isOfflineAction = null) {
        _checkConnectionRunning = true;

        yield return new WaitForEndOfFrame();

        // This may wait across many frames; _checkConnectionRunning stays true for that whole
        // time.
        while ((SocialSDK.Instance && SocialSDK.IsAnyConnectingState(Swim.Social.SocialSDK.Instance.ConnectionState))) {
            yield return null;
        }

        // Little hack to allow active connections to the swim backend to establish when restarting to game after exit.
        _isConnected = SocialSDK.Instance == null || (_internetReachability && (SocialSDK.Instance.ConnectionState >= EConnectionState.Disconnected));

        if (_isConnected && isOnlineAction != null) {
            isOnlineAction();
        } else if (!_isConnected && isOfflineAction != null) {
            isOfflineAction();
        }
        _checkConnectionRunning = false;
        _connectionChecked = true;
    }

    void netCmd() {

    }
}
