// Stand-in for Unity's DataPrivacyButton: the page address comes from the analytics service, which is not reachable here.
using UnityEngine;

namespace UnityEngine.Analytics
{
    public class DataPrivacyButton : MonoBehaviour
    {
        public void OpenDataPrivacyUrl()
        {
            // The real button asks the analytics service for a per-user page; with no service the request fails.
            Debug.LogWarning("DataPrivacyButton: failed to get the data privacy page: the analytics service is not reachable");
        }
    }
}
