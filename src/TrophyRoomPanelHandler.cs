/*
 * Builds and drives the trophy room screen: a horizontally scrolling grid of trophy tiles, a
 * three-button tier navigation bar, reward popups and a percentage hint. Start creates one tile
 * per displayed trophy and skips legacy trophies not yet reached. It lays the tiles out in columns
 * of three, maps each tier to its first tile and its navigation button, sizes the content and
 * scrolls to the first claimable tile. OnEnable refreshes the tiles, scrolls again, listens for
 * trophy claims and may set up a trophy shop offer; OnDisable stops listening. Scrolling moves the
 * active navigation button to follow the viewport centre, but not while scrollToTile is running a
 * scroll, until the scroll helper calls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TrophyRoomPanelHandler : MonoBehaviour
{
    public Transform TrophyTilesParent;
    public TrophyTileHandler TrophyTileTemplate;
    public List<Trophy> DisplayedTrophies;
    public ScrollToObjectHandler scrollTo;
    public MenuNavigationBar navigationBar;
    public AchievementRewardPanel trophyRewardPanel;
    public RectTransform scrollboxViewport;
    public TutorialTrophyRoom TutorialTrophyRoom;
    public RectTransform PercentageHint;

    /// <summary>
    /// Tiles in DisplayedTrophies order without the skipped legacy ones; null until Start runs.
    /// </summary>
    private List<TrophyTileHandler> trophyTiles;
    /// <summary>
    /// First tile of each tier, used as the fallback scroll target and as the x thresholds for the
    /// navigation bar.
    /// </summary>
    private Dictionary<TrophyTier, RectTransform> firstTilesOfTier;
    private Dictionary<TrophyTier, NavigationButton> tiersNavigationButtons;
    private ScrollRect scroll;
    private Vector2 tileSize;
    /// <summary>
    /// False while a scroll started by code is running, so its onValueChanged events do not change
    /// the active button.
    /// </summary>
    private bool scrollEnabled = true;
    /// <summary>
    /// Ensures the percentage hint is shown automatically at most once per lifetime of this
    /// component.
    /// </summary>
    private bool showedAutoHintThisSession;

    // offers 
    [SerializeField] private ShopOfferPopupHandler specialOfferPopup;
    /// <summary>
    /// Number of newly completed trophies between offers, read from remote config in OnEnable.
    /// </summary>
    private int trophyOfferFrequency1;
    private int trophyOfferFrequency2;

    private void Start()
    {
        scroll = scrollTo.GetComponent<ScrollRect>();
        scroll.onValueChanged.AddListener(updateNavigationBar);

        // The scroll helper calls this when it finishes, turning navigation bar updates back on.
        scrollTo.onCompleteScrolling = SetEnableScrollUpdate;

        // The template's size is used as the grid cell size.
        tileSize = TrophyTileTemplate.GetComponent<RectTransform>().rect.size;
        trophyTiles = new List<TrophyTileHandler>();
        DisableWhenInvisibleOnScroll disableWhenInvisible = GetComponent<DisableWhenInvisibleOnScroll>();
        PioneerTrophies trophies = GameData.Instance.getTrophies();

        // Set locations of trophies
        int locationIndex = -1;
        // Counts skipped tiles so the content width covers only the tiles that are placed.
        int legacyTrophies = 0;
        for (int i = 0; i < DisplayedTrophies.Count; i++)
        {
            TrophyTileHandler tile = Instantiate(TrophyTileTemplate, TrophyTilesParent);
            tile.setTrophy(DisplayedTrophies[i]);
            // A legacy trophy whose progress is below its target is created and then destroyed, so
            // it takes no grid slot.
            if (tile.Trophy.Legacy && GameData.Instance.GetTrophyProgress(tile.Trophy) < tile.Trophy.TargetValueProgress)
            {
                legacyTrophies++;
                Destroy(tile.gameObject);
                continue;
            }
            else
            {
                locationIndex++;
                // Tiles fill each column top to bottom: column = index / 3, row = index % 3. For
                // example, index 4 goes to column 1, row 1: x = 1.5 * tileSize.x, y = -tileSize.y.
                Vector2 location = new Vector2(locationIndex / 3 * tileSize.x + tileSize.x * 0.5f, locationIndex % 3 * -tileSize.y);
                tile.transform.localPosition = location;
                tile.PercentageHintClicked += setPercentageHint;
                trophyTiles.Add(tile);
                disableWhenInvisible.ElementsToDisable.Add(tile.GetComponent<RectTransform>());
                tile.Refresh();
            }           
        }

        // Connect trophies with the first trophy of each tier
        firstTilesOfTier = new Dictionary<TrophyTier, RectTransform>();
        // LINQ First throws if no placed tile has the tier, so each of the three tiers needs at
        // least one visible tile.
        firstTilesOfTier.Add(trophies.BronzeTier, trophyTiles.First(x => x.Trophy.Tier.Equals(trophies.BronzeTier)).GetComponent<RectTransform>());
        firstTilesOfTier.Add(trophies.SilverTier, trophyTiles.First(x => x.Trophy.Tier.Equals(trophies.SilverTier)).GetComponent<RectTransform>());
        firstTilesOfTier.Add(trophies.GoldTier, trophyTiles.First(x => x.Trophy.Tier.Equals(trophies.GoldTier)).GetComponent<RectTransform>());

        // Connect tiers with navigation buttons
        tiersNavigationButtons = new Dictionary<TrophyTier, NavigationButton>();
        // Navigation buttons 0, 1 and 2 are taken as bronze, silver and gold.
        tiersNavigationButtons.Add(trophies.BronzeTier, navigationBar.NavigationButtons[0]);
        tiersNavigationButtons.Add(trophies.SilverTier, navigationBar.NavigationButtons[1]);
        tiersNavigationButtons.Add(trophies.GoldTier, navigationBar.NavigationButtons[2]);

        // Width is the number of columns times the tile width; for example, 10 placed tiles give
        // ceil(10 / 3) = 4 columns.
        TrophyTilesParent.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.CeilToInt((DisplayedTrophies.Count - legacyTrophies) / 3f) * tileSize.x, 0);

        scrollToTile(getFirstTrophyReadyToClaim());

        disableWhenInvisible.Init();

        initTutorial();
    }

    private void initTutorial()
    {
        // Runs only after the main tutorial is done and before the trophy room tutorial is
        // finished, and only if the FinishTutorial trophy has a tile.
        if (GameData.Instance.isTutorialCompleted() && !GameData.Instance.tutorialTrophyRoomCompleted)
        {
            TrophyTileHandler finalTrophy = trophyTiles.Find(x => x.Trophy.Equals(GameData.Instance.getTrophies().FinishTutorial));
            if (finalTrophy != null)
            {
                TutorialTrophyRoom.ClaimReward = finalTrophy.ClaimParent.GetComponentInChildren<Button>().gameObject;
                TutorialTrophyRoom.FirstTrophy = trophyTiles.Find(x => x.Trophy.Equals(GameData.Instance.getTrophies().FinishTutorial)).gameObject;
                scrollToTile(finalTrophy);
                TutorialTrophyRoom.gameObject.SetActive(true);
                TutorialTrophyRoom.StartTutorial(this);
            }
        }
    }

    public void ShowInfoPopup()
    {
        if (!GameData.Instance.tutorialTrophyRoomCompleted)
            return;
        FindObjectOfType<MenuStateManager>().TrophyInfoPopup.SetActive(true);
    }

    private void OnEnable()
    {
        SWRVE.SendEvent("menu.enterTrophyRoom");
        
        // if already entered trophy room, if any of the rewards is not collected, show it
        if (GameData.Instance.tutorialTrophyRoomCompleted)
        {
            // FirstOrDefault on the dictionary returns a default pair with a null Key when no tier
            // gives a reward, which the check below relies on.
            KeyValuePair<TrophyTier, int> tier = GameData.Instance.FinishedTrophiesAmount.FirstOrDefault(x => GameData.Instance.GetRewardUnlockedByTrophies(x.Key));
            if (tier.Key != null)
            {
                ShowTrophyCollectionReward(tier.Key);
            }
        }

        // On first activation Unity calls OnEnable before Start, so the tiles do not exist yet;
        // Start does these steps itself in that case.
        if (trophyTiles != null)
        {
            scrollToTile(getFirstTrophyReadyToClaim());
        }
        if (trophyTiles != null)
        {
            for (int i = 0; i < trophyTiles.Count; i++)
            {
                trophyTiles[i].Refresh();
            }
        } 
        if (trophyTiles != null)
        {
            initTutorial();
        }
        // Paired with the removal in OnDisable, so claims only trigger reward popups while the
        // room is enabled.
        TrophiesManager.TrophyClaimed += TrophyClaimed;

        // Falls back to 3 and 5 when the remote attribute is absent.
        trophyOfferFrequency1 = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "TrophyOfferFrequency1", 3);
        trophyOfferFrequency2 = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "TrophyOfferFrequency2", 5);
        showTrophyOfferIfNeeded();
    }

    private void OnDisable()
    {
        if (TutorialTrophyRoom.isActiveAndEnabled == true)
        {
            TutorialTrophyRoom.DeactivateTutorial();
        }
        TrophiesManager.TrophyClaimed -= TrophyClaimed;
    }

    private void TrophyClaimed(Trophy trophy)
    {
        ShowTrophyReward(trophy);
        updateLockedTrophyTiles();
    }

    private void updateLockedTrophyTiles()
    {
        // Only tiles with a nonzero AmountOfTrophiesToUnlock can change their lock state after a
        // claim, so only those are refreshed.
        for (int i = 0; i < trophyTiles.Count; i++)
        {
            if (trophyTiles[i].Trophy.AmountOfTrophiesToUnlock != 0)
            {
                trophyTiles[i].Refresh();
            }
        }
    }

    private void ShowTrophyCollectionReward(TrophyTier tier)
    {
        Skill skill = GameData.Instance.GetRewardUnlockedByTrophies(tier);
        if (skill != null)
        {
            int trophiesToUnlockSkill = GameData.Instance.GetAmountOfTrophiesToUnlockedSkill(skill);
            // The localization key is built from the tier's NameId without its "TROPHY_" prefix;
            // the format gets the tier colour as an RGBA hex string and the trophy count needed
            // for the skill.
            string header = string.Format(Localizer.text("TROPHY_UNLOCK_REWARD_" + tier.NameId.Replace("TROPHY_", string.Empty)), ColorUtility.ToHtmlStringRGBA(tier.TextColor), trophiesToUnlockSkill);
            trophyRewardPanel.ShowCollectionReward(skill, header);
        }
    }

    private void ShowTrophyReward(Trophy trophy)
    {
        // With a skill reward, the combined collection-and-trophy panel is shown; otherwise the
        // trophy reward is shown alone.
        Skill skill = GameData.Instance.GetRewardUnlockedByTrophies(trophy.Tier);
        if (skill != null)
        {
            int trophiesToUnlockSkill = GameData.Instance.GetAmountOfTrophiesToUnlockedSkill(skill);
            string header = string.Format(Localizer.text("TROPHY_UNLOCK_REWARD_" + trophy.Tier.NameId.Replace("TROPHY_", string.Empty)), ColorUtility.ToHtmlStringRGBA(trophy.Tier.TextColor), trophiesToUnlockSkill);
            trophyRewardPanel.ShowCollectionAndTrophyReward(skill, trophy, header);
        }
        else
        {
            trophyRewardPanel.ShowTrophyReward(trophy);
        }
        
    }

    /// <summary>
    /// Parameterless public overload so it can be assigned to the scroll helper's
    /// onCompleteScrolling callback.
    /// </summary>
    public void SetEnableScrollUpdate() { SetEnableScrollUpdate(true); }
    private void SetEnableScrollUpdate(bool isEnabled)
    {
        scrollEnabled = isEnabled;
    }

    private void updateNavigationBar(Vector2 position)
    {
        if (scrollEnabled)
        {
            // The viewport centre in content coordinates plus half a tile. For example, content at
            // x = -1000 with an 800-wide viewport and 200-wide tiles gives 1000 + 400 + 100 =
            // 1500.
            float position_X = -TrophyTilesParent.localPosition.x + scrollboxViewport.rect.size.x * 0.5f + tileSize.x * 0.5f;
            PioneerTrophies trophies = GameData.Instance.getTrophies();
            // Works because the tiers are laid out left to right as bronze, silver, gold.
            if (position_X < firstTilesOfTier[trophies.SilverTier].localPosition.x)
            {
                navigationBar.ChangeActiveButton(tiersNavigationButtons[trophies.BronzeTier]);
            }
            else if (position_X < firstTilesOfTier[trophies.GoldTier].localPosition.x) // silver
            {
                navigationBar.ChangeActiveButton(tiersNavigationButtons[trophies.SilverTier]);
            }
            else // gold
            {
                navigationBar.ChangeActiveButton(tiersNavigationButtons[trophies.GoldTier]);
            }
        }
    }

    /// <summary>
    /// A null tier matches every tier. The method returns the first ready-to-claim tile in layout
    /// order, or else the first tile of the tier (bronze when the tier is null). GetComponent on
    /// the stored RectTransform finds the TrophyTileHandler on the same object.
    /// </summary>
    private TrophyTileHandler getFirstTrophyReadyToClaim(TrophyTier tier = null)
    {
        for (int i = 0; i < trophyTiles.Count; i++)
        {
            Trophy trophy = trophyTiles[i].Trophy;
            if (trophy.Tier.Equals(tier) || tier == null)
            {
                if (trophy.IsReadyToClaim())
                {
                    return trophyTiles[i];
                }
            }
        }

        if (tier == null)
        {
            return firstTilesOfTier[GameData.Instance.getTrophies().BronzeTier].GetComponent<TrophyTileHandler>();
        }
        return firstTilesOfTier[tier].GetComponent<TrophyTileHandler>();
    }

    private void scrollToTile(TrophyTileHandler trophyTile)
    {
        // The button is set directly and scroll-driven updates are disabled, so the scroll
        // animation cannot switch it to a different tier on its way.
        navigationBar.ChangeActiveButton(tiersNavigationButtons[trophyTile.Trophy.Tier]);
        scrollTo.ScrollHorizontally(trophyTile.GetComponent<RectTransform>());
        SetEnableScrollUpdate(false);

        // show hint about percentage of players that claimed trophy - only on entering room, and only while no silver tier trophy is finished
        if (GameData.Instance.tutorialTrophyRoomCompleted && !showedAutoHintThisSession && 
            GameData.Instance.FinishedTrophiesAmount[GameData.Instance.getTrophies().SilverTier] == 0)
        {
            setPercentageHint(trophyTile);
            showedAutoHintThisSession = true;
        }
    }

    private void setPercentageHint(TrophyTileHandler trophyTile)
    {
        // The hint is moved under the tile and centred, and the SineMovement baseline is reset so
        // it moves around its new spot.
        PercentageHint.SetParent(trophyTile.transform);
        PercentageHint.anchoredPosition = Vector3.zero;
        PercentageHint.GetComponent<SineMovement>().ResetInitialPosition();
        // Switching it off and on restarts the hint's enable-time behaviour even if it was already
        // active.
        PercentageHint.gameObject.SetActive(false);
        PercentageHint.gameObject.SetActive(true);
    }

    public void ScrollToTier(TrophyTier tier)
    {
        scrollToTile(getFirstTrophyReadyToClaim(tier));
    }

    private void showTrophyOfferIfNeeded()
    {
        PioneerSkills skills = GameData.Instance.getSkills();
        // Counts completed trophies; the offers compare this with the count stored when each offer
        // was last triggered.
        int trophiesAmountCompleted = GameData.Instance.getTrophies().TrophiesDictionary.Count(x => x.Value.IsProgressCompleted());
        int trophyOfferLastDisplayedFor = GameData.Instance.GetTrophyOfferShownAmount();
        int trophyOffer2LastDisplayedFor = GameData.Instance.GetTrophy2OfferShownAmount();
        
        if (GameData.Instance.tutorialTrophyRoomCompleted)
        {
            // For example, with 7 completed, 3 stored and a frequency of 3, 7 - 3 = 4 ≥ 3, so this
            // triggers and stores 7.
            if (trophiesAmountCompleted - trophyOfferLastDisplayedFor >= trophyOfferFrequency1)
            {
                // The count is stored and saved even when the skill check below fails, so the next
                // check waits a full interval again.
                GameData.Instance.SetTrophyOfferShownAmount(trophiesAmountCompleted);
                GameData.Instance.savePlayerData();
                // display the trophy offer
                if (skills.MachineGun.IsLocked() && skills.HandCannon.IsLocked())
                {
                    specialOfferPopup.SetDisplayedOffer(ShopOffersManager.Instance.ShopOffersList[17]);
                    Debug.Log("haha--隐藏弹框");
                    // The offer is set on the popup, but its main object is then set inactive, so
                    // nothing is shown here.
                    specialOfferPopup.MainObject.SetActive(false);
                }
            }
            else if (trophiesAmountCompleted - trophyOffer2LastDisplayedFor >= trophyOfferFrequency2)
            {
                GameData.Instance.SetTrophy2OfferShownAmount(trophiesAmountCompleted);
                GameData.Instance.savePlayerData();
                // display the trophy offer
                if (skills.PlasmaEmitter.IsLocked() && skills.RayGun.IsLocked())
                {
                    specialOfferPopup.SetDisplayedOffer(ShopOffersManager.Instance.ShopOffersList[19]);
                    specialOfferPopup.MainObject.SetActive(false);
                }
            }
        }
    }
}
