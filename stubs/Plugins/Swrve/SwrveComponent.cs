// Stand-in for the Swrve SDK's scene component: holds the SDK and its config; the SDK starts on Start.
using Swrve;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance { get; private set; }

    public int AppId;
    public string ApiKey;
    public bool InitialiseOnStart = true;

    public SwrveSDK SDK { get; private set; } = new SwrveSDK();
    public SwrveConfig Config { get; set; } = new SwrveConfig();

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    private void Start()
    {
        if (InitialiseOnStart && !SDK.Initialised) Init(AppId, ApiKey);
    }

    public void Init(int appId, string apiKey)
    {
        SDK.Init(appId, apiKey, Config);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
