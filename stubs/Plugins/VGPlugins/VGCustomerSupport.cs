// Stand-in for VGPlugins' customer support component: keeps the support site's address and opens it.
using UnityEngine;

namespace VGPlugins.VGCustomerSupport
{
    public class VGCustomerSupport : MonoBehaviour
    {
        public string SupportUrl { get; private set; }

        public void Initialize(string supportUrl) { SupportUrl = supportUrl; }

        public void OpenSupportSite()
        {
            if (string.IsNullOrEmpty(SupportUrl))
            {
                Debug.LogWarning("VGCustomerSupport: no support site set");
                return;
            }
            Application.OpenURL(SupportUrl);
        }
    }
}
