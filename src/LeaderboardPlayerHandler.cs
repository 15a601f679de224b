/*
 * Fills one leaderboard row from a LeaderboardPlayer: name, time as minutes:seconds.hundredths,
 * one-based rank, a rank-change arrow and a highlight for the user's own row. It then widens the
 * rank circle to fit the rank text and moves the text block to start right after it.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPlayerHandler : MonoBehaviour
{
    public Text Name;
    public Text Time;
    public Text Rank;
    public GameObject DecreaseIcon;
    public GameObject IncreaseIcon;
    public Image Background;
    public Color localUserColor;
    public RectTransform circle;
    public RectTransform textsBoxes;
    private int padding = 10;

    public void SetPlayer(LeaderboardPlayer player)
    {
        Name.text = player.name;
        setTimeTextWithFormat(player);
        Rank.text = player.localPosition.ToString();
        DecreaseIcon.SetActive(player.status == LeaderboardStatus.Decrease);
        IncreaseIcon.SetActive(player.status == LeaderboardStatus.Increase);
        if (player.isLocalPlayer)
        {
            Background.color = localUserColor;
        }
        setGlobalPlayingPLayer();
    }

    private void setTimeTextWithFormat(LeaderboardPlayer player)
    {
        // The minutes field comes from TotalMinutes, so 65.43 s prints as 01:05.43. The invariant
        // culture keeps the decimal separator a dot in every locale.
        var secondsWithDecimal = player.time.Seconds + player.time.Milliseconds / 1000f;
        var stringSecondsWithDecimal = (secondsWithDecimal).ToString("00.00", CultureInfo.InvariantCulture);
        Time.text = string.Format("{0:00}:{1}", (int)player.time.TotalMinutes, stringSecondsWithDecimal);
    }

    public void ChangeRank(int rank)
    {
        Rank.text = rank.ToString();
    }

    public void ChangeRankAnim(int rank)
    {
        iTween.PunchScale(Rank.gameObject, iTween.Hash("amount", new Vector3(1.5f, 1.5f, 1), "time", 1f));
        Rank.text = rank.ToString();
    }

    private void setGlobalPlayingPLayer()
    {
        if (textsBoxes)
        {
            // Circle width is the rank text width plus 10 on each side, at least 70: a 30-wide
            // rank gives 70 and an 80-wide one gives 100.
            circle.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                Mathf.Clamp(Rank.preferredWidth + 2 * padding, 70, Rank.preferredWidth + 2 * padding));
            textsBoxes.anchoredPosition = new Vector2(circle.anchoredPosition.x + circle.sizeDelta.x,
                textsBoxes.anchoredPosition.y);
        }
    }
}
