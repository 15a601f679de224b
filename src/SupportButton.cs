/*
 * Opens the customer support site from a button: the required support component is initialized
 * with the SupportURL attribute of the Support resource, defaulting to an empty string, and then
 * opened.
 */
using UnityEngine;
using VGPlugins.VGCustomerSupport;

[RequireComponent(typeof(VGCustomerSupport))]
public class SupportButton : MonoBehaviour
{

    VGCustomerSupport VGCS;

    void Start()
    {
        VGCS = GetComponent<VGCustomerSupport>();
    }

    public void SupportButtonClicked()
    {
        if (VGCS != null)
        {
            VGCS.Initialize(SWRVE.GetResourceAttribute<string>("Support", "SupportURL", string.Empty));
            VGCS.OpenSupportSite();
        }
    }
}
