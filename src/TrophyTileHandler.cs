/*
 * Shows one trophy as a tile: title, description or unlock requirement, progress, emblem, colours
 * and the share of players who own it. Refresh rebuilds all of this from the trophy and GameData.
 * It runs when a new trophy is set, on any trophy completion while the tile is enabled, and after
 * a claim. The claim button claims through TrophiesManager and saves; the percentage button passes
 * the tile to the PercentageHintClicked subscriber.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TrophyTileHandler : MonoBehaviour
{
    public Text HeaderText;
    public Text DescriptionText;
    public Text ProgressText;
    public Text PercentageOfPlayersText;
    public Image Icon;
    public Image IconBackground;
    public Image ProgressFill;
    public Image LockedIcon;
    public Image Header;
    public GameObject ProgressParent;
    public GameObject ClaimParent;
    public GameObject FinishParent;
    public GameObject Glow;
    public Image Background;
    public Image[] Frames;
    public Image BgTriangle;
    public List<Color> ActiveColors;
    public List<Color> InactiveColors;

    public Trophy Trophy;
    public Action<TrophyTileHandler> PercentageHintClicked;

    /// <summary>
    /// Mid grey at 80% alpha, used for locked emblems and unfinished icons.
    /// </summary>
    private static Color grayedOutColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);

    protected virtual void OnEnable()
    {
        TrophiesManager.TrophyCompleted += onTrophyCompleted;
    }

    protected virtual void OnDisable()
    {
        TrophiesManager.TrophyCompleted -= onTrophyCompleted;
    }


    private void onTrophyCompleted(Trophy trophy)
    {
        Refresh();
    }

    public void setTrophy(Trophy trophy)
    {
        // Setting the same trophy again skips the refresh.
        if (this.Trophy != trophy)
        {
            this.Trophy = trophy;
            Refresh();
        }
    }

    public void Refresh()
    {
        // Uses Unity's object truth test; there is nothing to draw until a trophy is set.
        if (!Trophy)
        {
            return;
        }

        int progress = GameData.Instance.GetTrophyProgress(Trophy);
        int required = Trophy.TargetValueProgress;
        bool locked = Trophy.IsLocked();

        string description;
        if (!locked)
        {
            description = string.Format(Localizer.text(Trophy.DescriptionId), required);
        }
        else
        {
            // Counts trophies still needed in this tier; for example, 5 needed with 3 finished
            // gives 2.
            int progressTier = GameData.Instance.FinishedTrophiesAmount[Trophy.Tier];
            int progressRemaining = Trophy.AmountOfTrophiesToUnlock - progressTier;
            string htmlColor = ColorUtility.ToHtmlStringRGB(Trophy.Tier.TextColor);
            string nameId = Localizer.text(Trophy.Tier.NameId);
            description = string.Format(Localizer.text("YOU_NEED_MORE_TROPHIES_TO_UNLOCK"), progressRemaining, htmlColor, nameId);
        }

        Header.color = Trophy.Tier.HeaderColor;
        HeaderText.text = Localizer.text(Trophy.Id);
		// 单独修改标题
		if(HeaderText.text.Equals("PC30")){
			HeaderText.text = "远程30";
		}else if(HeaderText.text.Equals("HANS")){
			HeaderText.text = "汉斯";
		}
        DescriptionText.text = description;
        ProgressText.text = string.Format("{0}/{1}", progress, required);
        Icon.sprite = Trophy.Icon;

        bool completed = Trophy.IsProgressCompleted();
        bool readyToClaim = Trophy.IsReadyToClaim();
        bool finished = Trophy.IsFinished();
        // Single-step trophies never show a progress bar.
        bool singleProgress = Trophy.TargetValueProgress == 1;
        FinishParent.SetActive(finished);
        ClaimParent.SetActive(readyToClaim);
        ProgressParent.SetActive(!finished && !readyToClaim && !locked && !singleProgress);
        Glow.SetActive(finished);
        Icon.gameObject.SetActive(!locked);
        LockedIcon.gameObject.SetActive(locked);
        IconBackground.sprite = finished ? Trophy.Tier.ClaimedEmblemSprite : Trophy.Tier.UnclaimedEmblemSprite;
        IconBackground.color = locked ? grayedOutColor : Color.white;
        Icon.color = finished ? Color.white : grayedOutColor;
        // The fill is only updated while incomplete; 1.0f forces float division, so 3 of 4 gives
        // 0.75.
        if (!completed) { ProgressFill.fillAmount = 1.0f * progress / required; }
        // Each colour list is read by index: 0 for the background, 1 for the triangle, 2 for the
        // frames, so each list needs at least three entries.
        List<Color> colors = completed ? ActiveColors : InactiveColors;
        Background.color = colors[0];
        BgTriangle.color = colors[1];
        for (int i = 0; i < Frames.Length; ++i) Frames[i].color = colors[2];

        // percentage of players calculations
        float percentage = TrophiesManager.GetPercentageOfPlayersThatHaveTrophy(Trophy.Id);
        PercentageOfPlayersText.text = Mathf.RoundToInt(percentage) + "%";
    }

    public void ClaimButtonPressed()
    {
        Debug.Log("sasa--TrophyTileHandler--ClaimButtonPressed点击领取奖杯按钮");
        // 成就页面点击按钮
        MyAdvertisementManager.OnShowInnerAds(4);


        // Claims first, then refreshes so the tile shows the finished state, then saves the new
        // state.
        TrophiesManager.ClaimTrophy(Trophy);
        Refresh();
        GameData.Instance.savePlayerData();

    }

    public void DisplayPercentageHint()
    {
        if (PercentageHintClicked != null)
        {
            PercentageHintClicked(this);
        }
    }
}
