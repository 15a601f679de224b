/*
 * Slot button showing a skill's icon and name, with the icon rocking between -30 and +30 degrees
 * in a looping ping-pong while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipSlotButton : MonoBehaviour
{
    public Image Icon;
    public Text NameText;

    protected virtual void OnEnable()
    {
        float degrees = 30;

        // The icon is set to -30 first so the tween to +30 starts from one end of the swing each
        // time it is enabled.
        Icon.transform.rotation = Quaternion.Euler(0, 0, -degrees);
        iTween.RotateTo(Icon.gameObject, new System.Collections.Hashtable() {
            {"z", degrees},
            {"time", 0.8f},
            {"islocal", true},
            {"looptype",iTween.LoopType.pingPong},
            {"easeType", iTween.EaseType.easeInOutSine},
        });
    }

    protected virtual void OnDisable()
    {
        iTween.Stop(Icon.gameObject);
    }

    public void SetSkill(Skill skill)
    {
        Icon.sprite = skill.Icon;
        NameText.text = skill.GetName();
    }
}
