/*
 * Runs deeplink strings made of ';'-separated commands, each a keyword followed by space-separated
 * arguments. The commands grant currencies, chests, tokens, weapons or tiers, switch menu panels,
 * open URLs or fall through to console commands. A string containing a "bundle" command is held
 * back: execute stores its coin and gem prices, its optional IAP product id and the whole string
 * in static fields, then raises a flag. LateUpdate finishes the bundle over the next frames. If a
 * product id is set, it first switches the shop purchaser to that product. On a later frame it
 * charges the prices and either buys the product, with PurchaseComplete replaying the bundle, or
 * replays the bundle directly. generateShopItemsFromDeeplink describes the rewards as ShopItems
 * for that store purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class Deeplink : MonoBehaviour
{
    public MenuPanelsManager panelsManager;
    public MenuNavigationBar navigationBar;

    public MenuPanel gearPanel;
    public NavigationButton gearButton;
    public MenuPanel shopPanel;
    public NavigationButton shopButton;
    public MenuPanel weaponsPanel;
    public NavigationButton weaponsButton;
    public MenuPanel skillsPanel;
    public NavigationButton skillsButton;
    public MenuPanel spaceBasePanel;
    public NavigationButton spaceBaseButton;
    public MenuPanel liveEventsPanel;
    public NavigationButton liveEventsButton;

    /// <summary>
    /// Filled in LateUpdate just before a deeplink IAP purchase and cleared again in
    /// PurchaseComplete. At all other times it is null.
    /// </summary>
    public List<ShopItem> DeepLinkShopItems => deepLinkShopItems;

    /// <summary>
    /// Unity's overloaded bool check treats a destroyed component as false, so a destroyed instance
    /// is reported as null.
    /// </summary>
    public static Deeplink Instance
    {
        get
        {
            if (_instance)
                return _instance;
            else
                return null;
        }
    }


    private static Deeplink _instance;
    /// <summary>
    /// Bundle state is kept in static fields. execute fills it on the first pass, and LateUpdate
    /// and PurchaseComplete consume it.
    /// </summary>
    private static bool _isBundle;
    private static string _bundleDeeplink;
    private static int _bundlePriceCoins;
    private static int _bundlePriceGems;
    private static string _bundleIAP;
    /// <summary>
    /// Holds the product id after the purchaser was switched, so the following frame knows which
    /// product to buy.
    /// </summary>
    private static string _lastBundleIAP;
    private static bool _executeBundle;


    private ShopPurchaser shopPurchaser;
    private List<ShopItem> deepLinkShopItems = null;

    void Awake()
    {
        // The first instance wins. Any later duplicate destroys its whole GameObject.
        if (!_instance)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    static bool purchaserRegistered;

    void LateUpdate()
    {
        if (!purchaserRegistered && ShopManager.Instance != null)
        {
            purchaserRegistered = true;
        }

        // Example with an IAP id: in frame one the product is switched and the id moves to
        // _lastBundleIAP while the flag stays set. In frame two the flag is cleared and the prices
        // are checked. With 150 coins and 3 gems against prices of 100 coins and 5 gems, nothing
        // is spent and the bundle is dropped.
        if (_executeBundle)
        {
            if (!string.IsNullOrEmpty(_bundleIAP)) //if IAP needs to be ckecked then all necessary conditions should be met, but 1 frame is not enough time for purchaser to change product
            {
                // Kept in a field because PurchaseComplete resets this same purchaser.
                shopPurchaser = ShopManager.Instance.GetComponent<ShopPurchaser>();
                shopPurchaser.ChangeProductID(_bundleIAP);
                shopPurchaser.GenerateListOfProducts();

                _lastBundleIAP = _bundleIAP;
                _bundleIAP = null;
            }
            else
            {
                _executeBundle = false;
                if (GameData.Instance.getCoins() >= _bundlePriceCoins && GameData.Instance.getGems() >= _bundlePriceGems)
                {
                    // Coins and gems are taken before the store purchase starts.
                    GameData.Instance.spendCoins(_bundlePriceCoins);
                    GameData.Instance.spendGems(_bundlePriceGems);
                    if (_lastBundleIAP != null) //if IAP needs to be ckecked then wait here for purchaser to change product
                    {
                        ShopManager.Instance.IsPurchase = false;
                        ShopManager.Instance.IsDeeplinkPurchase = true;
                        // Built from the stored full bundle string, so the store flow has
                        // ShopItems describing every reward in it.
                        deepLinkShopItems = generateShopItemsFromDeeplink(_bundleDeeplink);
                        shopPurchaser.BuyProductID(_lastBundleIAP);
                        _lastBundleIAP = null;
                    }
                    else
                    {
                        execute(_bundleDeeplink, executeBundle: true);
                    }
                }
            }
        }
    }

    public void PurchaseComplete(Product product)
    {
        // Replays with executeBundle true. This skips reading the bundle markers again, and at the
        // end of execute _executeBundle becomes false, so LateUpdate does not start another round.
        execute(_bundleDeeplink, executeBundle: true);
        ShopManager.Instance.IsDeeplinkPurchase = false;
        deepLinkShopItems = null;
        shopPurchaser.ResetPurchaser();
        shopPurchaser = null;
    }

    void changeMenuPanel(MenuPanel menuPanel, NavigationButton navigationButton)
    {
        panelsManager.ChangeActivePanel(menuPanel);

        // The navigation button is optional. Without it only the panel changes.
        if (navigationButton)
        {
            navigationBar.ChangeActiveButton(navigationButton);
        }
    }

    void openURL(string link)
    {
        string url = string.Empty;
        string fbUrl = string.Empty;

        if (link.StartsWith("fb://"))
        {
            url = link;

            fbUrl = link.Replace("fb://profile?id=", "https://facebook.com/")
                    .Replace("fb://", "https://facebook.com/");
        }
        else if (link.Contains("facebook.com/"))
        {
            fbUrl = link;
            string type = (!link.Contains("www.facebook.com/")) ? "facebook.com/" : "www.facebook.com/";

            url = "fb://" + link.Replace(type, "profile?id=")
                    .Replace("https://", string.Empty)
                    .Replace("http://", string.Empty);
        }

        // Only the app-scheme URL is trimmed. The web URL keeps any trailing slash.
        url = url.TrimEnd('/');

        if (url != string.Empty || fbUrl != string.Empty)
        {
            float openURLStartTime = Time.timeSinceLevelLoad;
            Application.OpenURL(url);

            // Compares level time before and after the first OpenURL call. The web URL is opened
            // as well when that gap is at most one second.
            if (Time.timeSinceLevelLoad - openURLStartTime <= 1f)
            {
                Application.OpenURL(fbUrl);
            }
        }
        else
        {
            // Links of any other form are opened unchanged.
            Application.OpenURL(link);
        }
    }

    /// <summary>
    /// Uses the same grammar as execute but mostly only describes rewards. Exceptions: addxp grants
    /// XP immediately, and addchest adds the chest to the opening panel's list. Each recognised
    /// reward command yields one ShopItem, while bundle, price, iap and menu keywords yield
    /// nothing. Example: "addcoins 500" gives an item named DEEPLINK_OFFER_COINS_500 with
    /// CoinsAmount 500.
    /// </summary>
    List<ShopItem> generateShopItemsFromDeeplink(string deeplink)
    {
        var result = new List<ShopItem>();
        string[] deeplinks = deeplink.Split(';');
        for (int i = 0; i < deeplinks.Length; i++)
        {
            ShopItem shopItem = ScriptableObject.CreateInstance(typeof(ShopItem)) as ShopItem;
            shopItem.GemsAmount = 0;
            shopItem.CoinsAmount = 0;
            string command = deeplinks[i].Trim();
            string[] commands = command.Split(' ');
            for (int j = 0; j < commands.Length; j++)
                commands[j] = commands[j].Trim();

            int value = 0;
            // value stays 0 when the second word is missing or is not an integer.
            if (commands.Length > 1)
                int.TryParse(commands[1], out value);

            if (commands[0].Length > 0)
            {
                switch (commands[0].ToLower())
                {
                    case "addcoins":
                        shopItem.Name = "DEEPLINK_OFFER_COINS_" + value;
                        shopItem.PurchaseSource = "Deeplink";
                        shopItem.CoinsAmount = value;
                        result.Add(shopItem);
                        break;
                    case "addchest":
                        // Expects a chest name as the second word. Matching against the shop's
                        // chest names ignores case.
                        shopItem.Name = "DEEPLINK_OFFER_CHEST_" + commands[1].ToUpper();
                        shopItem.PurchaseSource = "Deeplink";
                        shopItem.Chest = ShopManager.Instance.Chests.Find(x => x.ChestName.ToUpper().Equals(commands[1].ToUpper()));
                        if (shopItem.Chest != null)
                            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Add(shopItem.Chest);
                        result.Add(shopItem);
                        break;
                    case "addgems":
                        shopItem.Name = "DEEPLINK_OFFER_GEMS_" + value;
                        shopItem.PurchaseSource = "Deeplink";
                        shopItem.GemsAmount = value;
                        result.Add(shopItem);
                        break;
                    case "addcrystals":
                        shopItem.Name = "DEEPLINK_OFFER_CRYSTALS_" + value;
                        shopItem.PurchaseSource = "Deeplink";
                        shopItem.CrystalsAmount = value;
                        result.Add(shopItem);
                        break;
                    case "addxp":
                        shopItem.Name = "DEEPLINK_OFFER_XP_" + value;
                        shopItem.PurchaseSource = "Deeplink";
                        GameData.Instance.addXp(value);
                        result.Add(shopItem);
                        break;
                    case "addtoken":
                        shopItem.Tokens = new List<string>();
                        // The third word is the count. Example: "addtoken fire 3" gives Tokens
                        // FIRE, FIRE, FIRE and the name DEEPLINK_OFFER_TOKENS_FIRE_3.
                        int.TryParse(commands[2], out value);
                        shopItem.Name = "DEEPLINK_OFFER_TOKENS_" + commands[1].ToUpper() + "_" + value;
                        shopItem.PurchaseSource = "Deeplink";

                        for (int index = 0; index < value; index++)
                        {
                            shopItem.Tokens.Add(commands[1].ToUpper());
                        }
                        result.Add(shopItem);

                        break;
                    case "addskills":
                        shopItem.SkillCards = new List<string>();
                        int.TryParse(commands[2], out value);
                        shopItem.Name = "DEEPLINK_OFFER_SKILL_" + commands[1].ToUpper() + "_" + value;
                        shopItem.PurchaseSource = "Deeplink";

                        // Stores the skill name and the raw count text as one space-separated
                        // string.
                        shopItem.SkillCards.Add(commands[1].ToUpper() + " " + commands[2]);

                        result.Add(shopItem);
                        break;
                    case "addweapon":
                        shopItem.WeaponIds = new List<WeaponIds>();
                        shopItem.Name = "DEEPLINK_OFFER_" + commands[1].ToUpper();
                        shopItem.PurchaseSource = "Deeplink";

                        // "addweapon rifle" parses to WeaponIds.WEAPON_PLAYER_RIFLE. Enum.Parse
                        // throws if no such member exists.
                        shopItem.WeaponIds.Add((WeaponIds)System.Enum.Parse(typeof(WeaponIds), "WEAPON_PLAYER_" + commands[1].ToUpper()));
                        result.Add(shopItem);
                        break;
                    case "setarmourtier":
                        shopItem.Name = "DEEPLINK_OFFER_ARMOUR_TIER_" + value;
                        shopItem.PurchaseSource = "Deeplink";
                        shopItem.ArmourTier = value;
                        result.Add(shopItem);
                        break;
                    case "setrobottier":
                        shopItem.Name = "DEEPLINK_OFFER_ROBOT_TIER_" + value;
                        shopItem.PurchaseSource = "Deeplink";
                        shopItem.RobotTier = value;
                        result.Add(shopItem);
                        break;
                    case "bundle":                    
                    case "coinsprice":
                    case "gemsprice":
                    case "iap":
                    case "menushop":
                    case "menugear":
                    case "menuweapons":
                    case "menuskills":
                    case "menuspacebase":
                    case "menuliveevents":
                        break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Has two modes. A normal call records bundle markers and applies commands only when no bundle
    /// has been seen. A call with executeBundle true keeps the stored prices and applies every
    /// command.
    /// </summary>
    public void execute(string deeplink, bool executeBundle = false)
    {
        // Starts an empty chest list on each run, so the panel opened at the end shows only chests
        // from this deeplink.
        if (ShopManager.Instance != null && ShopManager.Instance.ChestOpeningPanel != null)
            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>();
        else
            Debug.LogError("Deeplink::execute() error[code 1]: ShopManager is null, or one of its members, assignment failed.");
        string[] deeplinks = deeplink.Split(';');
        if (!executeBundle)
        {
            _isBundle = false;
            _bundlePriceCoins = 0;
            _bundlePriceGems = 0;
        }
        for (int i = 0; i < deeplinks.Length; i++)
        {

            string command = deeplinks[i].Trim();
            string[] commands = command.Split(' ');
            for (int j = 0; j < commands.Length; j++)
                commands[j] = commands[j].Trim();

            int value = 0;
            if (commands.Length > 1)
                int.TryParse(commands[1], out value);

            string option = null;
            // The trimmed second word, used as the IAP product id.
            if (commands.Length > 1 && !string.IsNullOrEmpty(commands[1]))
            {
                option = commands[1].Trim();
            }

            if (!executeBundle)
            {
                switch (commands[0].ToLower())
                {
                    case "bundle":
                        _isBundle = true;
                        // Stores the entire deeplink rather than this one segment, so the replay
                        // runs all of its commands.
                        _bundleDeeplink = deeplink;
                        break;
                    case "coinsprice":
                        _bundlePriceCoins = value;
                        break;
                    case "gemsprice":
                        _bundlePriceGems = value;
                        break;
                    case "iap":
                        _bundleIAP = option;
                        break;
                }
            }

            // _isBundle turns true only when the bundle segment is reached. From then on it holds
            // back that segment and every later one on the first pass.
            if (executeBundle || !_isBundle)
            {
                // Skips empty segments, such as those left by a trailing ';' or a double ';;'.
                if (commands[0].Length > 0)
                {
                    switch (commands[0].ToLower())
                    {
                        case "addcoins":
                            GameData.Instance.addCoins(value, "Deeplink", true);
                            break;
                        case "addchest":
                            TokenCurrencyChest chest = ShopManager.Instance.Chests.Find(x => x.ChestName.ToUpper().Equals(commands[1].ToUpper()));
                            if (chest != null)
                                ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Add(chest);
                            break;
                        case "addgems":
                            GameData.Instance.addGems(value, "Deeplink", true);
                            break;
                        case "addcrystals":
                            GameData.Instance.addCrystals(value, "Deeplink");
                            break;
                        case "addxp":
                            GameData.Instance.addXp(value);
                            break;
                        case "menushop":
                            changeMenuPanel(shopPanel, shopButton);
                            break;
                        case "menugear":
                            changeMenuPanel(gearPanel, gearButton);
                            break;
                        case "menuweapons":
                            changeMenuPanel(weaponsPanel, weaponsButton);
                            break;
                        case "menuskills":
                            changeMenuPanel(skillsPanel, skillsButton);
                            break;
                        case "menuspacebase":
                            changeMenuPanel(spaceBasePanel, spaceBaseButton);
                            break;
                        case "menuliveevents":
                            changeMenuPanel(liveEventsPanel, liveEventsButton);
                            break;
                        case "addtoken":
                            // The count defaults to 1 when only a token name is given. An
                            // unparsable count leaves value at 0.
                            if (commands.Length > 2)
                            {
                                int.TryParse(commands[2], out value);
                                GameData.Instance.addTokens(commands[1].ToUpper(), value);
                            }
                            else if (commands.Length > 1)
                            {
                                GameData.Instance.addTokens(commands[1].ToUpper(), 1);
                            }
                            //Track Skill Tokens Data
                            GameData.Instance.SendSkillStatusEvent();
                            break;
                        case "addweapon":
                            if (commands.Length > 1)
                            {
                                GameData.Instance.AddBoughtSkillId(commands[1].ToUpper());
                                GameData.Instance.savePlayerData();
                            }
                            break;
                        case "setarmourtier":
                            GameData.Instance.setPlayerArmourTier(value);
                            break;
                        case "setrobottier":
                            GameData.Instance.setRobotTier(value);
                            break;
                        case "bundle": //ignore bundle commands
                        case "coinsprice":
                        case "gemsprice":
                        case "iap":
                            break;
                        default:
                            // Unrecognised commands are tried as links first and otherwise passed
                            // whole, arguments included, to the console command system.
                            if (command.Contains("://")) //if not match any case assume its a link
                            {
                                openURL(command);
                            }
                            else
                            { //if not even a link, try to call a console command
                                ConsoleCommandManager.CallConsoleCommand(command);
                            }
                            break;
                    }
                }
            }
        }

        if (ShopManager.Instance != null && ShopManager.Instance.ChestOpeningPanel != null && ShopManager.Instance.ChestOpeningPanel.ChestsConfigs != null)
        {
            // The chest panel is shown only when this run added at least one chest.
            if (ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Count > 0)
                if (ShopManager.Instance.ChestOpeningPanel.gameObject != null)
                    ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
                else
                    Debug.LogError("Deeplink::execute() error[code 3]: ShopManager is null, or one of its members, assignment failed.");
        }
        else
            Debug.LogError("Deeplink::execute() error[code 2]: ShopManager is null, or one of its members, assignment failed.");

        // Player data is saved once, after all commands have run.
        GameData.Instance.savePlayerData();

        // True only after a first pass that found a bundle. A bundle replay sets it false.
        _executeBundle = _isBundle && !executeBundle;
    }

}
