/*
 * Paints a leaderboard tab header with the given colour and shows inActiveEffect only while the
 * tab is not active.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardHeaderHandler : MonoBehaviour
{
    public Image background;
    public GameObject inActiveEffect;

    public void SetActive(bool isActive, Color color)
    {
        background.color = color;
        inActiveEffect.SetActive(!isActive);
    }
}
