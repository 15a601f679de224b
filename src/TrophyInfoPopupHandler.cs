/*
 * Opens a trophy info popup. Each enable fills the three multiplier texts, builds the reward rows
 * once, plays a spring scale-in, and binds the Android back button to hide MainObject. Disabling
 * the popup clears that binding. Rows are clones of a hidden template, and each gets its Reward
 * before activation, so its Start can read it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class TrophyInfoPopupHandler : MonoBehaviour
{
    [Header("Scene References")]
    public GameObject MainObject;
    public TrophyInfoItemHandler TrophyInfoItemTemplate;
    public GameObject UnlockItemsUIContainer;
    public PioneerTrophies Trophies;

    public Text[] RewardCardsMultiplierTexts = new Text[] { };
    public TrophyTier[] TrophyTiers = new TrophyTier[] { };


    void OnEnable()
    {
        TrophyInfoItemTemplate.gameObject.SetActive(false);
        SetRewardCardsMultiplierTexts();
        SetUnlockItemsToShow();

        // The scale is reset first because ScaleFrom tweens back to the current scale, and a
        // reopen after an interrupted tween would otherwise settle at the wrong size.
        transform.localScale = Vector3.one;
        iTween.ScaleFrom(gameObject, iTween.Hash(
            "easeType", iTween.EaseType.spring,
            "scale", new Vector3(2.5f, 2.5f, 2.5f),
            "time", 0.25f,
            "islocal", true,
            "movetopath", false,
            "ignoretimescale", true
            ));

        GameData.Instance.setAndroidBackButtonAction(() =>
        {
            MainObject.gameObject.SetActive(false);
        });
    }

    void SetUnlockItemsToShow()
    {
        // Rows are built only while the container holds nothing besides the template, if the
        // template sits inside it. For example, template inside and childCount 1 means no rows
        // yet, so re-enabling never adds duplicates.
        if (UnlockItemsUIContainer.transform.childCount == (TrophyInfoItemTemplate.transform.parent == UnlockItemsUIContainer.transform ? 1 : 0))
        {
            

            // The key is the tier rank plus amount/1000, so tiers group first and amounts sort
            // within them. For example, silver 250 gives 1.25. Amounts of 1000 or more reach into
            // the next tier's keys.
            var rewards = Trophies.rewardsForCollection.OrderBy(x => TierOrder(x) + x.amount / 1000d).ToArray();

            for (int i = 0; i < rewards.Length; i++)
            {
                var reward = rewards[i];
                var trophyInfoItemHandler = Instantiate(TrophyInfoItemTemplate, UnlockItemsUIContainer.transform);
                trophyInfoItemHandler.Reward = reward;
                trophyInfoItemHandler.gameObject.SetActive(true);
            }
        }
    }

    int TierOrder(CollectionsReward collectionsReward)
    {
        if (collectionsReward.tier.NameId.ToLower().Contains("silver")) return 1;
        if (collectionsReward.tier.NameId.ToLower().Contains("gold")) return 2;
        return 0;
    }

    void SetRewardCardsMultiplierTexts()
    {
        // Exactly the first three entries of both arrays are read, so each array needs at least
        // three.
        for (int i = 0; i < 3; i++)
        {
            RewardCardsMultiplierTexts[i].text = "x" + TrophyTiers[i].TokensRewarded;
        }
    }

    void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    public void ClosePopup()
    {
        MainObject.SetActive(false);
    }
}
