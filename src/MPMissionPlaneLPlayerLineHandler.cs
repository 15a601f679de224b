/*
 * Fills in one player row of a multiplayer mission panel. Its setters push a name, a level label,
 * four colors and a loading or loaded state into UI references assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPMissionPlanelPlayerLineHandler : MonoBehaviour
{
    public Text PlayerName;
    public Text PlayerLevel;
    public GameObject CheckmarkIcon;
    public GameObject LoadingIcon;

    public Image HighlightImage;
    public Image CorImage;
    public Image EndImage;

    public enum EIconType
    {
        ICON_LOADING,
        ICON_LOADED,
    }

    public void SetColors(Color MainObjectColor, Color HighLightColor, Color CorElementColor, Color EndElementColor)
    {
        // Needs an Image on this same GameObject, since the row's main color is written to it
        // directly.
        this.gameObject.GetComponent<Image>().color = MainObjectColor;
        HighlightImage.color = HighLightColor;
        CorImage.color = CorElementColor;
        EndImage.color = EndElementColor;
    }

    public void SetName(string Name)
    {
        PlayerName.text = Name;
    }

    public void SetLevel(int Level)
    {
        // The level is appended to a fixed label prefix, so level 12 shows as "等级. 12".
        PlayerLevel.text = "等级. " + Level;
    }

    public void SetIcon(EIconType Icon)
    {
        // Loading shows the spinner and hides the checkmark and level, while loaded does the
        // reverse. Any other enum value changes nothing.
        switch(Icon)
        {
            case EIconType.ICON_LOADING:
            {
                CheckmarkIcon.SetActive(false);
                LoadingIcon.SetActive(true);
                PlayerLevel.gameObject.SetActive(false);
            }
            break;
            case EIconType.ICON_LOADED:
            {
                CheckmarkIcon.SetActive(true);
                LoadingIcon.SetActive(false);
                PlayerLevel.gameObject.SetActive(true);
            }
            break;
        }
    }
}
