/*
 * Keeps each listed component's enabled flag equal to this one's: enabling or disabling this
 * component does the same to all of them.
 */
using UnityEngine;

public class SwitchScriptsEnable : MonoBehaviour
{
    public MonoBehaviour[] ComponentsToSwitch;

    public void OnEnable()
    {
        EnableComponents(true);
    }

    public void OnDisable()  {
        EnableComponents(false);
    }

    void EnableComponents(bool Enable)
    {
        for (int i = 0; i < ComponentsToSwitch.Length; i++)
        {
            ComponentsToSwitch[i].enabled = Enable;
        }       
    }
}
