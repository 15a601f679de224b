/*
 * Picks which bundled shop offer the player sees, and keeps that choice stable across sessions. A
 * persistent singleton turns each editor-defined offer's enum suffix into its transaction suffix
 * on Awake. GenerateCustomOffer and GenerateSpecialOffer first walk fixed priority lists of
 * predefined offers and skip any the player has already seen or bought. If none is left, they fall
 * back to a remotely configured custom bundle, or to a random coin-gem-chest bundle sized to the
 * player's average spend. The chosen special offer is saved in GameData so LoadLastSpecialOffer
 * can rebuild it until RemovePurhcasedDisplayedOffer clears it. DiscardOldShopOffers runs both
 * generators and, once a timed window has elapsed, marks the current offer seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopOffersManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy only by that same object; it stays null
    /// until a manager has woken.
    /// </summary>
    private static ShopOffersManager instance;
    /// <summary>
    /// List of single shop items. They are combined into special offers.
    /// </summary>
    [Header("Shop items")]
    [Space(4)]
    public List<ShopItem> CoinsItems;
    /// <summary>
    /// Every combination of one coin, one gem and one chest item forms a candidate random offer, so
    /// lists of 3, 4 and 2 items give 24 bundles.
    /// </summary>
    public List<ShopItem> GemsItems;
    public List<ShopItem> ChestsItems;
    [Header("Shop offers")]
    [Space(4)]
    /// <summary>
    /// List of predefiend shop offers. One shop offer contains several shop items.
    /// All shop offer are set in editor. Every shop offer gets its "transactionId" suffix on init.
    /// </summary>
    public ShopOffer[] ShopOffersList;

    public static ShopOffersManager Instance
    {
        get { return instance; }
    }

    protected virtual void Awake()
    {
        // Only the first manager to wake becomes the instance and survives scene loads; each later
        // copy destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;

            DontDestroyOnLoad(gameObject);

            //parse enum suffix from data
            foreach (ShopOffer shopOffer in ShopOffersList)
            {
                // The enum member name, e.g. suffix.wel_off_1 becoming "wel_off_1", is the id the
                // Generate methods compare against the seen and purchased id lists.
                shopOffer.TransactionIdSuffix = shopOffer.ProductSuffix.ToString();
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns the first of wel_off_3, cards_off_2 and cards_off_3 that the player has neither seen
    /// nor bought; otherwise it builds a fresh custom offer from remote resource attributes and
    /// does not store it in GameData.
    /// </summary>
    public ShopOffer GenerateCustomOffer()
    {
        List<String> displayedOffersIds = GameData.Instance.GetSeenSpecialOfferIds();
        List<String> purchasedOffersIds = GameData.Instance.GetVerifiedPurchasesIds();
        List<String> customOffersIds = GameData.Instance.GetRestoredPurchasesIds();
        // Restored purchases count as bought, so the checks below skip a restored offer just like
        // a verified one.
        purchasedOffersIds.AddRange(customOffersIds);

        if (!displayedOffersIds.Contains(suffix.wel_off_3.ToString()) &&
            !purchasedOffersIds.Contains(suffix.wel_off_3.ToString()))
        {
            // First throws if ShopOffersList has no offer with this suffix, so every suffix tested
            // in these checks must exist in the editor list.
            return ShopOffersList.First(x => x.ProductSuffix == suffix.wel_off_3);
        }

        if (!displayedOffersIds.Contains(suffix.cards_off_2.ToString()) &&
            !purchasedOffersIds.Contains(suffix.cards_off_2.ToString()))
        {
            return ShopOffersList.First(x => x.ProductSuffix == suffix.cards_off_2);
        }

        if (!displayedOffersIds.Contains(suffix.cards_off_3.ToString()) &&
            !purchasedOffersIds.Contains(suffix.cards_off_3.ToString()))
        {
            return ShopOffersList.First(x => x.ProductSuffix == suffix.cards_off_3);
        }
        ShopOffer customOffer = new ShopOffer();
        string[] availableOfferSuffixes = (string[])SWRVE.GetResourceAttributeArray<string>("CustomShopOffers", "DisplayedOffers", new string[] { "01" });
        // DisplayedCustomOfferIndex grows by one each time discardOldCustomOffer ends a window,
        // and the modulo cycles through the configured list: index 5 with three suffixes picks
        // suffixes[2].
        string offerSuffix = availableOfferSuffixes[GameData.Instance.DisplayedCustomOfferIndex % availableOfferSuffixes.Length];
        string configPath = "Config/ShopItems/";
        // Suffix "01" gives the resource name CustomShopOffer01; each attribute read below falls
        // back to its default when it is absent.
        string filePath = "CustomShopOffer" + offerSuffix;

        customOffer.TransactionIdSuffix = SWRVE.GetResourceAttribute<string>(filePath, "OfferId", "spe_off_s");
        // Each ItemN attribute names an asset under Config/ShopItems/; the as cast yields null
        // when no ShopItem is loaded from that path.
        customOffer.ShopItems =
           new List<ShopItem> {
                Resources.Load(configPath + SWRVE.GetResourceAttribute<string>(filePath, "Item1", "CoinsL")) as ShopItem,
                Resources.Load(configPath + SWRVE.GetResourceAttribute<string>(filePath, "Item2", "CoinsL")) as ShopItem,
                Resources.Load(configPath + SWRVE.GetResourceAttribute<string>(filePath, "Item3", "CoinsL")) as ShopItem,
           };
        customOffer.DiscountPercentage = SWRVE.GetResourceAttribute<int>(filePath, "DiscountPercentage", 50);
        customOffer.Name = "GALACTIC_OFFER";

        return customOffer;
    }

    /// <summary>
    /// Priority order: wel_off_1, ext_off_3, cards_off_01, ext_off_4, then the saved running
    /// special offer, and finally a newly drawn random bundle that is saved to player data.
    /// </summary>
    public ShopOffer GenerateSpecialOffer()
    {
        // check for welcome offer
        List<String> displayedOffersIds = GameData.Instance.GetSeenSpecialOfferIds();
        List<String> purchasedOffersIds = GameData.Instance.GetVerifiedPurchasesIds();
        List<String> restoredOffesIds = GameData.Instance.GetRestoredPurchasesIds();
        purchasedOffersIds.AddRange(restoredOffesIds);

        if (!displayedOffersIds.Contains(suffix.wel_off_1.ToString())
            && !purchasedOffersIds.Contains(suffix.wel_off_1.ToString()))
        {
            return ShopOffersList.First(x => x.ProductSuffix == suffix.wel_off_1);
        }

        // Reaching this check means wel_off_1 was already seen or bought, so the extra purchase
        // test limits ext_off_3 to players who saw wel_off_1 without buying it.
        if (!displayedOffersIds.Contains(suffix.ext_off_3.ToString())
            && !purchasedOffersIds.Contains(suffix.ext_off_3.ToString())
            && !purchasedOffersIds.Contains(suffix.wel_off_1.ToString()))
        {
            return ShopOffersList.First(x => x.ProductSuffix == suffix.ext_off_3);
        }

        if (!displayedOffersIds.Contains(suffix.cards_off_01.ToString())
            && !purchasedOffersIds.Contains(suffix.cards_off_01.ToString()))
        {
            return ShopOffersList.First(x => x.ProductSuffix == suffix.cards_off_01);
        }

        if (!displayedOffersIds.Contains(suffix.ext_off_4.ToString())
            && !purchasedOffersIds.Contains(suffix.ext_off_4.ToString()))
        {
            return ShopOffersList.First(x => x.ProductSuffix == suffix.ext_off_4);
        }

        // show special offer

        //check if there is offer being displayed, show it, if not generate
        if (GameData.Instance.SpecialOfferIdSuffix != null
           && GameData.Instance.SpecialOfferIdSuffix != string.Empty
           && GameData.Instance.SpecialOfferItems != null
           )
        {
            // A saved suffix plus item list means an offer is still running, so the same bundle is
            // returned instead of drawing a new one.
            return LoadLastSpecialOffer();
        }

        // The cast truncates rather than rounds: an average of 5.999 dollars becomes 599 cents.
        int averagePurchaseCostCents = (int)(ShopManager.Instance.GetAverageDollarPurchaseCost() * 100); //convert from dollars to cents

        ShopOffer specialOffer = getRandomSpecialOffer(averagePurchaseCostCents);
        List<string> items = new List<string>();
        foreach (ShopItem shopItem in specialOffer.ShopItems)
        {
            // Stores asset names, which LoadLastSpecialOffer prefixes with Config/ShopItems/ to
            // load the items again.
            items.Add(shopItem.name);
        }
        specialOffer.Name = "SPECIAL_OFFER"; //translation

        GameData.Instance.SpecialOfferIdSuffix = specialOffer.TransactionIdSuffix;
        GameData.Instance.SpecialOfferItems = items;
        GameData.Instance.SpecialOfferName = specialOffer.Name;

        // Saved at once so the same offer comes back after a restart.
        GameData.Instance.savePlayerData();

        return specialOffer;
    }

    /// <summary>
    /// Rebuilds the offer saved by GenerateSpecialOffer. Enum.Parse throws unless the saved suffix
    /// is a member name of suffix, and the method reads exactly items 0 to 2, so a list shorter
    /// than three throws.
    /// </summary>
    public ShopOffer LoadLastSpecialOffer()
    {
        ShopOffer loadedOffer = new ShopOffer();

        string configPath = "Config/ShopItems/";

        loadedOffer.TransactionIdSuffix = GameData.Instance.SpecialOfferIdSuffix;
        loadedOffer.ProductSuffix = (suffix)System.Enum.Parse(typeof(suffix), loadedOffer.TransactionIdSuffix);
        List<string> items = GameData.Instance.SpecialOfferItems;
        loadedOffer.ShopItems =
           new List<ShopItem> {
                Resources.Load(configPath + items[0]) as ShopItem,
                Resources.Load(configPath + items[1]) as ShopItem,
                Resources.Load(configPath + items[2]) as ShopItem,
           };
        loadedOffer.Name = GameData.Instance.SpecialOfferName;

        return loadedOffer;
    }

    /// <summary>
    /// Clears the GameData fields without saving them; the next GenerateSpecialOffer then finds an
    /// empty suffix and draws a new offer.
    /// </summary>
    public void RemovePurhcasedDisplayedOffer()
    {
        GameData.Instance.SpecialOfferName = string.Empty;
        GameData.Instance.SpecialOfferIdSuffix = string.Empty;
        GameData.Instance.SpecialOfferItems = new List<string>();
    }

    /// <summary>
    /// Pools the offers of the groups allowed for this spend and picks one uniformly. Random.Range
    /// excludes its upper bound, so the index runs from 0 to Count-1, and an empty pool makes the
    /// indexing throw.
    /// </summary>
    ShopOffer getRandomSpecialOffer(int averagePurchaseCostCents)
    {
        List<ShopSpecialOfferGroup> allOffersGroups = getSpecialOfferGroups();
        List<String> possibleOffersGroups = getPossibleOfferGroupsIds(averagePurchaseCostCents);

        List<ShopOffer> possibleSpecialOffers = new List<ShopOffer>();

        for (int i = 0; i < possibleOffersGroups.Count; i++)
        {
            // Each id from getPossibleOfferGroupsIds names one of the six groups built by
            // getSpecialOfferGroups, so First finds a match.
            ShopSpecialOfferGroup possibleOffersGroup = allOffersGroups.First(x => x.TransactionIdSuffix == possibleOffersGroups[i]);
            possibleSpecialOffers.AddRange(possibleOffersGroup.AvailableSpecialOffers);
        }

        ShopOffer selectedOffer;
        int currentTimestamp = (int)Utils.getSystemTimestamp();
        // Seeding from the clock resets UnityEngine.Random's global state, which every later
        // Random call in the game then continues from.
        UnityEngine.Random.InitState(currentTimestamp);
        int selectedOfferIndex = UnityEngine.Random.Range(0, possibleSpecialOffers.Count);
        selectedOffer = possibleSpecialOffers[selectedOfferIndex];

        // The saved index refers to the pooled list, which holds the groups in the order of the
        // possible ids, each in coin-gem-chest generation order.
        GameData.Instance.SaveDisplayedSpecialOffer(averagePurchaseCostCents, selectedOfferIndex);

        return selectedOffer;
    }

    /// <summary>
    /// Returns the two group ids for the highest threshold the spend reaches. With the defaults,
    /// 599 cents matches 499 and gives spe_off_m and spe_off_l, while 3500 gives spe_off_xxl and
    /// spe_off_xxxl. A negative spend matches no threshold and keeps entry 0.
    /// </summary>
    List<String> getPossibleOfferGroupsIds(int averagePurchaseCostCents)
    {
        //<purchase amount (5.99), possible offers list(spe_off_s)>
        (int averagePurchase, List<string> possibleOffers)[] purchaseThresholds =
        {
            (0, new List<string>
                {
                     suffix.spe_off_s.ToString(),
                     suffix.spe_off_m.ToString()
                }
            ),
            (SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "AvgPurchaseThresholdCents1", 499),
                new List<string>
                {
                    suffix.spe_off_m.ToString(),
                    suffix.spe_off_l.ToString()
                }
            ),
            (SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "AvgPurchaseThresholdCents2", 999),
                new List<string>
                {
                    suffix.spe_off_l.ToString(),
                    suffix.spe_off_xl.ToString()
                }
            ),
            (SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "AvgPurchaseThresholdCents3", 1999),
                new List<string>
                {
                    suffix.spe_off_xl.ToString(),
                    suffix.spe_off_xxl.ToString()
                }
            ),
            (SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "AvgPurchaseThresholdCents4", 2999),
                new List<string>
                {
                    suffix.spe_off_xxl.ToString(),
                    suffix.spe_off_xxxl.ToString()
                }
            ),
        };

        var target = purchaseThresholds[0];
        // Scanning down from the last entry picks the highest-index entry at or below the spend,
        // even if the remote thresholds are not in ascending order.
        for (var i = purchaseThresholds.Length - 1; i >= 0; i--)
            if (purchaseThresholds[i].averagePurchase <= averagePurchaseCostCents)
            {
                target = purchaseThresholds[i];
                break;
            }
        return target.possibleOffers;
    }

    /// <summary>
    /// Builds six groups, each with a minimum bundle value in cents, and files every coin-gem-chest
    /// bundle into the highest group whose minimum the bundle's value reaches.
    /// </summary>
    List<ShopSpecialOfferGroup> getSpecialOfferGroups()
    {
        // prepare groups
        List<ShopSpecialOfferGroup> shopSpecialOfferGroups = new List<ShopSpecialOfferGroup>
        {
            new ShopSpecialOfferGroup
            {
                TransactionIdSuffix = suffix.spe_off_s.ToString(),
                ThresholdValue = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "S_OfferThresholdCents", 600)
            },
            new ShopSpecialOfferGroup
            {
                TransactionIdSuffix = suffix.spe_off_m.ToString(),
                ThresholdValue = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "M_OfferThresholdCents", 1000)
            },
            new ShopSpecialOfferGroup
            {
                TransactionIdSuffix = suffix.spe_off_l.ToString(),
                ThresholdValue = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "L_OfferThresholdCents", 1700)
            },
            new ShopSpecialOfferGroup
            {
                TransactionIdSuffix = suffix.spe_off_xl.ToString(),
                ThresholdValue = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "XL_OfferThresholdCents", 3200)
            },
            new ShopSpecialOfferGroup
            {
                TransactionIdSuffix = suffix.spe_off_xxl.ToString(),
                ThresholdValue = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "XXL_OfferThresholdCents", 6000)
            },
            new ShopSpecialOfferGroup
            {
                TransactionIdSuffix = suffix.spe_off_xxxl.ToString(),
                ThresholdValue = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "XXXL_OfferThresholdCents", 7600)
            }
        };

        //get all available offers list
        List<ShopOffer> allPossibleSpecialOffers = getAllPossibleSpecialOffers();

        //create the groups - add offers to the highest group whose threshold the offer cost reaches
        for (int i = 0; i < allPossibleSpecialOffers.Count; i++)
        {
            // Example with defaults: items worth 300, 500 and 900 cents total 1700, which reaches
            // L (1700) but not XL (3200), so the bundle joins spe_off_l. A total below the S
            // minimum joins no group and is never offered.
            int totalOfferCostCents = allPossibleSpecialOffers[i].ShopItems.Sum(x => x.ValueInCents);

            //find differences between costs, assign so that offer cost is between range
            for (int j = shopSpecialOfferGroups.Count - 1; j >= 0; j--)
            {
                if (shopSpecialOfferGroups[j].ThresholdValue <= totalOfferCostCents)
                {
                    shopSpecialOfferGroups[j].AvailableSpecialOffers.Add(allPossibleSpecialOffers[i]);
                    // Every bundle in a group gets the group's id as its transaction suffix, so
                    // all of them share one suffix.
                    allPossibleSpecialOffers[i].TransactionIdSuffix = shopSpecialOfferGroups[j].TransactionIdSuffix;
                    allPossibleSpecialOffers[i].Name = "SPECIAL_OFFER"; // translation

                    for (int k = 0; k < allPossibleSpecialOffers[i].ShopItems.Count; k++)
                    {
                        // These are the same ShopItem instances held in CoinsItems, GemsItems and
                        // ChestsItems, so the purchase source and event flag stay set on them for
                        // every later use.
                        allPossibleSpecialOffers[i].ShopItems[k].PurchaseSource = "SpecialOffer";
                        allPossibleSpecialOffers[i].ShopItems[k].SendCurrencyGivenEvent = true;
                    }
                    break;
                }
            }
        }

        return shopSpecialOfferGroups;
    }

    /// <summary>
    /// Builds bundles coin-major, then by gem, then by chest, and a fresh list is built on each
    /// call.
    /// </summary>
    List<ShopOffer> getAllPossibleSpecialOffers()
    {
        List<ShopOffer> allPossibleSpecialOffers = new List<ShopOffer>();
        for (int i = 0; i < CoinsItems.Count; i++)
        {
            for (int j = 0; j < GemsItems.Count; j++)
            {
                for (int k = 0; k < ChestsItems.Count; k++)
                {
                    ShopOffer offer = new ShopOffer();
                    offer.ShopItems.Add(CoinsItems[i]);
                    offer.ShopItems.Add(GemsItems[j]);
                    offer.ShopItems.Add(ChestsItems[k]);
                    allPossibleSpecialOffers.Add(offer);
                }
            }
        }
        return allPossibleSpecialOffers;
    }

    //return discount in percents
    public string GetOfferPercentageDiscount(ShopOffer shopOffer)
    {
        float totalDollarValue = shopOffer.ShopItems.Sum(x => x.ValueInCents) / 100f; //convert cents to dollars
        float totalLocalValue = totalDollarValue / ShopManager.Instance.GetLocalCurrencyToDollarConversionRate();
        float offerPrice = ShopManager.Instance.GetProductLocalizedPrice(shopOffer.TransactionIdSuffix);
        // Example: items worth 2000 cents at a rate of 1 are worth 20.00, and a price of 9.99
        // gives 1 - 0.4995 = 0.5005, which becomes "50%" after flooring. A price above the value
        // gives a negative figure.
        float discount = 1 - offerPrice / totalLocalValue;
        discount *= 100; //convert to percents
        discount = Mathf.Floor(discount);
        return discount + "%";
    }

    /// <summary>
    /// True when at least one item in the offer is non-consumable.
    /// </summary>
    public bool IsOfferNonConsumable(ShopOffer shopOffer)
    {
        return shopOffer.ShopItems.Find(x => x.IsNonConsumable) != null;
    }

    /// <summary>
    /// Runs the custom window first, then the special one.
    /// </summary>
    public void DiscardOldShopOffers()
    {
        discardOldCustomOffer();
        discardOldSpecialOffer();
    }

    /// <summary>
    /// GenerateSpecialOffer is called on every check, where it may draw and save a new offer, to
    /// learn which suffix to mark as seen if the window has ended.
    /// </summary>
    private void discardOldSpecialOffer()
    {
        // Zero means no window has started yet, so one starts now.
        if (GameData.Instance.SpecialOfferTimestamp == 0)
        {
            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
        }
        ShopOffer shopOffer = ShopOffersManager.Instance.GenerateSpecialOffer();
        long pastTime = Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp;
        long timeLimit = 24 * 3600;
        long timeLeft = timeLimit - pastTime;

        if (timeLeft <= 0)
        {
            // Moves the start forward by whole 24-hour periods so windows stay aligned to the
            // first start: started at T and checked at T+50h, the remainder is 2h and the new
            // start is T+48h.
            long remainder = (Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp) % timeLimit;
            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp() - remainder;
            // Marking the suffix seen lets the predefined checks in GenerateSpecialOffer move on
            // to the next entry, and clearing the stored offer makes the random path draw again.
            GameData.Instance.AddSeenSpecialOfferId(shopOffer.TransactionIdSuffix);
            ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();
        }
    }

    private void discardOldCustomOffer()
    {
        if (GameData.Instance.CustomOfferTimestamp == 0)
        {
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
        }
        // Called on every check, like the special-offer path, to learn which suffix to mark seen;
        // its window is aligned in the same way below.
        ShopOffer shopOffer = ShopOffersManager.Instance.GenerateCustomOffer();
        long pastTime = Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp;
        // The window length comes from a remote attribute and defaults to 24 hours.
        long timeLimit = SWRVE.GetResourceAttribute<int>("CustomShopOffers", "OfferTimeSeconds", 24 * 3600);
        long timeLeft = timeLimit - pastTime;

        if (timeLeft <= 0)
        {
            long remainder = (Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp) % timeLimit;
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp() - remainder;
            GameData.Instance.AddSeenSpecialOfferId(shopOffer.TransactionIdSuffix);
            // Advances the cycle that GenerateCustomOffer uses to pick the next configured suffix.
            GameData.Instance.DisplayedCustomOfferIndex += 1;
        }
    }

    protected virtual void OnDestroy()
    {
        // When a duplicate is destroyed, the live instance stays in place.
        if (instance == this)
        {
            instance = null;
        }
    }
}
