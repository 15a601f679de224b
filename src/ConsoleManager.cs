/*
 * Debug console commands for the game are collected in one persistent MonoBehaviour singleton. On
 * its first Awake it registers each command name, with a handler and help text, in
 * ConsoleCommandManager, and later copies destroy themselves so registration happens only once.
 * Each handler reads its raw argument string through the shared parsing helpers and then calls
 * into game singletons such as GameData, ShopManager, TransitionManager or GhostController,
 * usually saving player data afterwards. A few cheat flags and cached scene objects live on this
 * instance, so they carry over between separate commands and across scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fabric;
using UnityEngine;
using UnityEngine.Purchasing;

public class ConsoleManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to reach Awake and cleared in OnDestroy, so Instance is null
    /// before that Awake and after the owning object is destroyed.
    /// </summary>
    private static ConsoleManager _instance;

    public static ConsoleManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Cheat flags changed by the console commands below. Because the singleton survives scene
    /// loads, a value set here stays in effect after moving to another level.
    /// </summary>
    public bool godMode = false;
    public bool godModeRobo = true;

    public bool cooldownCheat = false;
    public bool reloadCheat = false;
    /// <summary>
    /// Weapon damage chosen with the dmg command. It keeps its initial -1 until that command runs
    /// with an argument.
    /// </summary>
    public int playerWeaponDamage = -1;

    public PurchaseEventArgs FakeArgs;
    
    #region CameraScanPrivate
    /// <summary>
    /// Camera most recently disabled by turnOffCamera. It is kept here because turnOnCamera cannot
    /// find an inactive camera by name with GameObject.Find.
    /// </summary>
    private Camera cameraToTurnedOn;
    private MeshRenderer[] objectsOnTheScreen;
    private SkinnedMeshRenderer[] skinnedObjectsOnTheScreen;
    /// <summary>
    /// Animations disabled by turnOffAnimations, cached so that turnOnAnimations re-enables that
    /// same set.
    /// </summary>
    private Animation[] animationsOfAllObjects;
    #endregion CameraScanPrivate

    //console command implementations
    private void registerConsoleCommands()
    {
        #region Public

        // Each call binds a console name to a handler and its help text. Handlers that take the
        // argument string and handlers that take none are both registered, and several names, such
        // as npop and npop1, share a single handler.
        ConsoleCommandManager.RegisterConsoleCommand("addCoins", addCoinsCmd, "Adds [X] coins to player profile call: addCoins [X]");
        ConsoleCommandManager.RegisterConsoleCommand("addGems", addGemsCmd, "Adds [X] gems to player profile call: addTokens [X]");
        ConsoleCommandManager.RegisterConsoleCommand("addXp", addXpCmd, "Adds [X] xp to player profile call: addXp [X]");
        ConsoleCommandManager.RegisterConsoleCommand("god", godModeCmd, "enable/disable god mode");
        ConsoleCommandManager.RegisterConsoleCommand("rgod", roboGodModeCmd, "enable/disable god mode for robo buddy");
        ConsoleCommandManager.RegisterConsoleCommand("cooldown", cooldownCmd, "enable/disable skills cooldowns");
        ConsoleCommandManager.RegisterConsoleCommand("reload", reloadCmd, "enable/disable reload cooldown");
        ConsoleCommandManager.RegisterConsoleCommand("svnRev", getSVNRevisionCmd, "Displays svn revision of current build");
        ConsoleCommandManager.RegisterConsoleCommand("unLvl", unlockLevelsCmd, "Unlock [X] next levels");
        ConsoleCommandManager.RegisterConsoleCommand("tokens", addTokensCmd, "Adds [X] tokens of every type");
        ConsoleCommandManager.RegisterConsoleCommand("rTokens", addRandTokensCmd, "Adds 0-6 (random amount) of tokens of every type");
        ConsoleCommandManager.RegisterConsoleCommand("dmg", setDamageCmd, "Sets player weapon damage to [X]");
        ConsoleCommandManager.RegisterConsoleCommand("resetProfile", resetProfileCmd, "Restart player profile");
        ConsoleCommandManager.RegisterConsoleCommand("killPlayer", killPlayerCmd, "Set player HP to 0");
        ConsoleCommandManager.RegisterConsoleCommand("logSpawners", logSpawnersCmd, "Display information about all Enemies Spawners");
        ConsoleCommandManager.RegisterConsoleCommand("push", sendExamplePushCmd, "Sends example push notification after 15s");
        ConsoleCommandManager.RegisterConsoleCommand("multipush", sendExampleMultiPushCmd, "Sends 3 example push notification with the same test id in a row after 15s");
        ConsoleCommandManager.RegisterConsoleCommand("unlockSkills", unlockActiveSkillsCmd, "Unlocks active skills");
        ConsoleCommandManager.RegisterConsoleCommand("armourTier", setArmourTierCmd, "Sets player armour tier to [X]");
        ConsoleCommandManager.RegisterConsoleCommand("roboTier", setRobotTierCmd, "Sets robot friend tier to [X]");
        ConsoleCommandManager.RegisterConsoleCommand("sendSwrveEvents", sendSwrveEvents, "Send buffered SWRVE events to server");
        ConsoleCommandManager.RegisterConsoleCommand("deeplink", deeplinkCmd, "Execute deeplink");
        ConsoleCommandManager.RegisterConsoleCommand("addStars", addStarsCmd, "Adds [X] stars");
        ConsoleCommandManager.RegisterConsoleCommand("setStarsOnMission", setStarsOnMissionCmd, "Sets [X] number of stars on [Y] Mission Number");
        ConsoleCommandManager.RegisterConsoleCommand("addGhost", addGhostCmd, "Spawn [X] PlayerGhosts");
        ConsoleCommandManager.RegisterConsoleCommand("removeGhost", removeGhostCmd, "Remove PlayerGhost");
        ConsoleCommandManager.RegisterConsoleCommand("removeGhosts", removeGhostsCmd, "Remove all PlayerGhosts");
        ConsoleCommandManager.RegisterConsoleCommand("killGhost", killGhostCmd, "Kills a PlayerGhost");
        ConsoleCommandManager.RegisterConsoleCommand("cutscenes", cutscenesCmd, "Enable / Disable cutscenes");
        ConsoleCommandManager.RegisterConsoleCommand("spawnGoblin", spawnGoblin, "Spawn goblin");
        ConsoleCommandManager.RegisterConsoleCommand("swrvePopups", swrvePopupsCmd, "enable/disable displaying SWRVE popups");
        ConsoleCommandManager.RegisterConsoleCommand("setWeapon", setActiveWeapon, "Set weapon [X] to player, [X] - weapon enum int ");
        ConsoleCommandManager.RegisterConsoleCommand("addRp", addRpCmd, "Adds [X] RankPoints");
        ConsoleCommandManager.RegisterConsoleCommand("resettroptut", resetTrophyTutorial, "reset trophy tutorial");
        ConsoleCommandManager.RegisterConsoleCommand("popoffer", showPopupOffer, "show offer with id [X]");
        ConsoleCommandManager.RegisterConsoleCommand("pingSWIM", pingSWIM, "returns SWIM response time [X] for command");
        ConsoleCommandManager.RegisterConsoleCommand("galreset", resetGalaxy, "shows galaxy progress reset popup");
        ConsoleCommandManager.RegisterConsoleCommand("horde", hordeCmd, "Starts Horde mode");

#region SPECIAL

        ConsoleCommandManager.RegisterConsoleCommand("turnOffCamera", turnOffCameraCmd, "Turn Off selected camera");
        ConsoleCommandManager.RegisterConsoleCommand("turnOnCamera", turnOnCameraCmd, "Turn On selected camera");
        ConsoleCommandManager.RegisterConsoleCommand("setLowQuality", setLowQualityCmd, "Set Low Quality");
        ConsoleCommandManager.RegisterConsoleCommand("setHighQuality", setHighQualityCmd, "Set High Quality");
        ConsoleCommandManager.RegisterConsoleCommand("setUnlitMaterial", setUnlitMaterialCmd, "Set Unlit Material on all objects");
        ConsoleCommandManager.RegisterConsoleCommand("turnOffAnimations", turnOffAnimationsCmd, "Turn Off all animations");
        ConsoleCommandManager.RegisterConsoleCommand("turnOnAnimations", turnOnAnimationsCmd, "Turn On all animations");
        ConsoleCommandManager.RegisterConsoleCommand("setLowResolution", setLowResolution, "Set Low Resolution");
        ConsoleCommandManager.RegisterConsoleCommand("disable", disableObjectsByName, "Disables first object on scene with specified name");
        ConsoleCommandManager.RegisterConsoleCommand("enable", enableObjectsByName, "Enables first object on scene with specified name");
        ConsoleCommandManager.RegisterConsoleCommand("unlockAchievement", unlockAchievementCmd, "Unlock selected achievement");
        ConsoleCommandManager.RegisterConsoleCommand("swimdebug", swimDebug, "Presents SWIM debug gui");
        ConsoleCommandManager.RegisterConsoleCommand("adsdebug", adsDebug, "Shows advertisement / offerwall debug panel");
        ConsoleCommandManager.RegisterConsoleCommand("rewvideo", showRewardVideo, "Displays reward based video ad");
        ConsoleCommandManager.RegisterConsoleCommand("intervideo", showInterstitialVideo, "Displays interstitial ad");
        ConsoleCommandManager.RegisterConsoleCommand("realads", setRealAds, "Sets true (no test/debug) ads for displaying");
        ConsoleCommandManager.RegisterConsoleCommand("openBaseBuilding", openBaseBuilding, "Open Base Building Level");

        ConsoleCommandManager.RegisterConsoleCommand("fakeBuy", FakeBuyCmd, "Fake buy made not in store");
        ConsoleCommandManager.RegisterConsoleCommand("fakeRestore", FakeRestorCmd, "Fake Restore And Generate New Special Offer");
        ConsoleCommandManager.RegisterConsoleCommand("repeatAutoRestore", RepeatAutoRestoreCmd, "Repeat Auto Restore");
        ConsoleCommandManager.RegisterConsoleCommand("showWelcOffer", ShowWelcOfferCmd, "Show welcome offer popup");

        ConsoleCommandManager.RegisterConsoleCommand("timeScale", setTimeScale, "Changes speed of game to [X], can be float, default is 1, call: timescale [X]");
        ConsoleCommandManager.RegisterConsoleCommand("fps", setFPS, "Changes target FPS to [X]");
        ConsoleCommandManager.RegisterConsoleCommand("crash", causeApplicationCrash, "Attepts to crash application on mobile devices");
        ConsoleCommandManager.RegisterConsoleCommand("ccrash", crashlyticsCrashCmd, "Crashlytics test Crash");
        ConsoleCommandManager.RegisterConsoleCommand("npop", delayedNativePopup1, "Test native popup with only ok button");
        ConsoleCommandManager.RegisterConsoleCommand("npop1", delayedNativePopup1, "Test native popup with only ok button");
        ConsoleCommandManager.RegisterConsoleCommand("npop2", delayedNativePopup2, "Test native popup with only ok button");

        ConsoleCommandManager.RegisterConsoleCommand("memchk", MemoryChecker.Spawn, "Spawns memory checker");
        ConsoleCommandManager.RegisterConsoleCommand("cpuinfo", CPUInfo.PrintCPUInfo, "Prints CPU Information to log");
        ConsoleCommandManager.RegisterConsoleCommand("dir", dirCmd, "list game directory contents");
        ConsoleCommandManager.RegisterConsoleCommand("rankup", RankUpRewardPanel.testRankUp, "Displays this rank up panel with animations.");
        ConsoleCommandManager.RegisterConsoleCommand("achievementsUnlocked", AchievementRewardPanel.testAchievementUnlock, "Displays temporary achievements.");

        ConsoleCommandManager.RegisterConsoleCommand("texmem", CheckTexturesMemory, "Logs texture memory information");

        ConsoleCommandManager.RegisterConsoleCommand("pushenable", PushEnable, "Triggers push registration");
        ConsoleCommandManager.RegisterConsoleCommand("explorer", DebugExplorerShow, "Shows Debug Explorer");

        ConsoleCommandManager.RegisterConsoleCommand("tropdata", TrophiesManager.DebugListTrophyProgress, "Displays debug info about trophies");
        ConsoleCommandManager.RegisterConsoleCommand("tropprog", TrophiesManager.DebugSetTrophyProgress, "Sets trophy [0] progress to [1]");
        ConsoleCommandManager.RegisterConsoleCommand("tropall", TrophiesManager.DebugSetAllTrophiesProgress, "Sets all trophies progress to {0}");

        ConsoleCommandManager.RegisterConsoleCommand("tropredis", TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts, "Displays TrophyRoom data saved in REDIS");
        ConsoleCommandManager.RegisterConsoleCommand("tropdel", TrophiesManager.DebugResetTrophiesRedis, "Resets REDIS trophy database");
#endregion SPECIAL
#endregion Public
    }

    private void resetGalaxy()
    {
        // The popup's prefab path and parent both come from the menu's MenuStateManager, so this
        // command works only while the menu scene is loaded.
        var menu = GameObject.FindObjectOfType<MenuStateManager>();
        if (menu != null)
        {
            string path = menu.galaxyResetPopupPrefabPath;
            // The prefab is loaded from Resources and placed under the parent of the existing
            // popup screen, so it sits in the same UI hierarchy as the other popups. It is then
            // activated explicitly.
            GameObject gp = Instantiate(Resources.Load(path), menu.PopupScreen.transform.parent) as GameObject;
            gp.SetActive(true);
        }
        else
        {
            Debug.LogError("Cannot find MenuStateManager, are you sure you are in menu?");
        }
    }

    private void DebugExplorerShow()
    {
        // WakeUp may return null, and the console is shown only when an instance came back.
        VGConsole explorer = VGConsole.WakeUp();
        if (explorer != null)
        {
            explorer.ShowConsole();
        }
    }

    private void PushEnable()
    {
        // Push registration is requested first, and then the player's permission flag is set. The
        // flag is not saved here.
        PushNotificationsManager.Instance.Register();
        GameData.Instance.allowedNotifications = true;
    }

    private void CheckTexturesMemory()
    {
        

    }

    void Awake()
    {
        // Singleton guard. The first instance persists across scene loads and registers the
        // commands, and any later copy destroys its whole GameObject so no command is registered
        // twice.
        if (!_instance)
        {
            _instance = this;
            DontDestroyOnLoad(_instance.gameObject);
            registerConsoleCommands();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    void OnDestroy()
    {
        // The reference is cleared only when the owning object is the one being destroyed.
        // Destroying a duplicate from Awake leaves the live singleton in place.
        if (_instance.gameObject == this.gameObject)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// With an argument, any integer greater than 0 sets the flag to true, while 0, negative
    /// numbers or text that fails to parse set it to false. With an empty argument the current
    /// value is flipped, so "god 1" enables the flag and a bare "god" toggles it.
    /// </summary>
    public static void getBoolFromArgs(string args, ref bool boolRef)
    {
        if (args.Length > 0)
        {
            int n;
            int.TryParse(args, out n);
            boolRef = n > 0 ? true : false;
        }
        else
        {
            boolRef = !boolRef;
        }

        return;
    }

    /// <summary>
    /// When parsing fails, TryParse writes 0, so empty or non-numeric text gives 0 rather than an
    /// exception.
    /// </summary>
    public static int getIntFromArgs(string args)
    {
        int n = 0;
        int.TryParse(args, out n);
        return n;
    }

    /// <summary>
    /// float.TryParse uses the current culture's number format, and text that fails to parse gives
    /// 0.
    /// </summary>
    public static float getFloatFromArgs(string args)
    {
        float f = 0.0f;
        float.TryParse(args, out f);
        return f;
    }

    //Command methods

    private void addCoinsCmd(string args)
    {
        // The amount is added under the source label "Debug" with the flag set to true. Unparsed
        // input adds 0.
        GameData.Instance.addCoins(getIntFromArgs(args), "Debug", true);
    }

    private void addGemsCmd(string args)
    {
        GameData.Instance.addGems(getIntFromArgs(args), "Debug", true);
    }

    private void addXpCmd(string args)
    {
        GameData.Instance.addXp(getIntFromArgs(args));
    }

    private void addRpCmd(string args)
    {
        GameData.Instance.addPlayerRankPoints(getIntFromArgs(args));
    }

    private void resetTrophyTutorial()
    {
        GameData.Instance.tutorialTrophyRoomCompleted = false;
        GameData.Instance.savePlayerData();
    }

    private void showPopupOffer(string args)
    {
        // The parsed number is used directly as an index into ShopOffersList.
        int offerId = getIntFromArgs(args);
        ShopOffer offer = ShopOffersManager.Instance.ShopOffersList[offerId];

        var canvas = FindObjectOfType<Canvas>();
        var shopPopupHandler = FindObjectOfType<MenuStateManager>().ShopOfferPopup as ShopOfferPopupHandler;
        shopPopupHandler.MainObject.SetActive(false);
        // The popup's scale is reset to 1 before the offer is assigned, and its main object is
        // left inactive afterwards.
        shopPopupHandler.transform.localScale = new Vector3(1,1,1);

        shopPopupHandler.SetDisplayedOffer(offer);
        shopPopupHandler.MainObject.SetActive(false);
    }

    private void pingSWIM(string args)
    {
        var data = new SWIMLeaderboardData();
        float start = Time.time;
        // The argument chooses the request: "get" or an empty string fetches the player's score,
        // "set" writes a score of 0, and "getscores" fetches 50 records starting at 0. Any other
        // word sends nothing. Every request uses 1000 as its first argument, and the callbacks are
        // empty.
        if (args == "get" || args.Length == 0)
        {
            data.GetPlayerScore(1000, (success, record) => { });
        }
        else if (args == "set")
        {
            data.SetScore(1000, 0, (success) => { });
        }
        else if (args == "getscores")
        {
            data.GetScores(1000, 0, 50, (success, records) => { });
        }
    }



    private void godModeCmd(string args)
    {
        // The flag is updated even when no player exists, so it is kept for later. It is applied
        // right away only to an active object named "Player".
        getBoolFromArgs(args, ref godMode);
        GameObject player = GameObject.Find("Player");
        if (player)
        {
            player.GetComponent<HealthHandler>().setGodMode(godMode);
        }
    }


    private void roboGodModeCmd(string args)
    {
        getBoolFromArgs(args, ref godModeRobo);
        // Unity names spawned prefab instances with a "(Clone)" suffix, which is why the robot is
        // searched for under this name.
        GameObject player = GameObject.Find("RobotFriend(Clone)");
        if (player)
        {
            player.GetComponent<HealthHandler>().setGodMode(godModeRobo);
        }
    }

    private void cooldownCmd(string args)
    {
        // After the flag changes, the LevelController rebuilds the player's skills, but only when
        // a level with that controller is loaded.
        getBoolFromArgs(args, ref cooldownCheat);
        GameObject levelController = GameObject.Find("LevelController");
        if (levelController)
        {
            levelController.GetComponent<LevelController>().populatePlayerSkills();
        }
    }

    private void reloadCmd(string args)
    {
        getBoolFromArgs(args, ref reloadCheat);
    }

    private void getSVNRevisionCmd()
    {
       
    }

    private void unlockLevelsCmd(string args)
    {
        int numberOfLevelsToUnlock = getIntFromArgs(args);
        if (numberOfLevelsToUnlock > 0)
        {
            // The highest completed level is raised by the argument plus one. For example, with
            // level 5 completed, "unLvl 2" calls setCompletedLevels(8). The game then returns to
            // MainMenu. An argument of 0, a negative number or one that fails to parse does
            // nothing.
            GameData.Instance.setCompletedLevels(GameData.Instance.getHighestCompletedLevel() + (numberOfLevelsToUnlock + 1));
            TransitionManager.Instance.transitionTo("MainMenu");
        }
    }

    private void addTokensCmd(string args)
    {
        int numberOfTokensToUnlock = getIntFromArgs(args);
        if(numberOfTokensToUnlock <= 0)
        { return; }

        // Locked skills are skipped. Each unlocked skill gets the requested amount, capped at the
        // tokens still needed to max it. For example, "tokens 10" on a skill needing 4 more adds
        // 4. The event is sent and data saved once, after the loop.
        var skills = GameData.Instance.getSkills().SkillsDictionary;
        foreach (var pair in skills)
        {
            if(pair.Value.IsLocked())
            { continue; }

            int upgradeTokenFromPrices = pair.Value.GetAmountOfTokensNeededToMax();
            int amountOfNewTokens = Mathf.Min(numberOfTokensToUnlock, upgradeTokenFromPrices);
            GameData.Instance.addTokens(pair.Key, amountOfNewTokens);
        }

        GameData.Instance.SendSkillStatusEvent();
        GameData.Instance.savePlayerData();
    }

    private void addRandTokensCmd(string args)
    {
        var skills = GameData.Instance.getSkills().SkillsDictionary;
        foreach (var pair in skills)
        {
            if (pair.Value.IsLocked())
            { continue; }

            var priceListSpecs = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(pair.Value.UpgradePrices);
            // The requirement is read at level Levels - 2 from the skill's price list, and the
            // tokens already owned are subtracted from it.
            int requiredTokens = priceListSpecs.getRequiredTokensAtLevel(pair.Value.Levels - 2);
            int currentToken = GameData.Instance.getTokenCount(pair.Value.Id);
            // Random.Range with integer bounds excludes the upper bound, so each skill receives 0
            // to 4 tokens, capped by the difference computed above.
            int amountOfNewTokens = Mathf.Min(UnityEngine.Random.Range(0, 5), requiredTokens - currentToken);
            GameData.Instance.addTokens(pair.Value.Id, amountOfNewTokens);
        }

        GameData.Instance.SendSkillStatusEvent();
        GameData.Instance.savePlayerData();
    }

    private void setDamageCmd(string args)
    {
        GameObject player = GameObject.Find("Player");
        if (player == null){ return; }

        // With an argument, the damage is stored and the active weapon is equipped again on the
        // player. Without an argument, the current weapon specs are only read.
        if (args.Length > 0)
        {
            playerWeaponDamage = getIntFromArgs(args);
            player.GetComponent<PlayerShootingHandler>().equipWeapon(GameData.Instance.getActiveWeapon());
        }
        else
        {
            WeaponSpecs weaponSpecs = player.GetComponent<PlayerShootingHandler>().getSpecs();
        }
    }

    private void resetProfileCmd(string args)
    {
        GameData.Instance.resetPlayerProgress();
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    private void logSpawnersCmd(string args)
    {
        // The level used for the report defaults to the current session level, and a numeric
        // argument overrides it.
        int currentLevel = GameData.Instance.getSessionLevel();
        if (args.Length > 0)
        {
            currentLevel = getIntFromArgs(args);
        }

        EnemySpawner[] spawners = GameObject.FindObjectsOfType(typeof(EnemySpawner)) as EnemySpawner[];
        foreach (EnemySpawner spawner in spawners)
        {
            spawner.logSpawnerSettings(currentLevel);
        }
    }

    private void sendExampleMultiPushCmd(string args)
    {
        // The loop runs from 0 to 2 inclusive, scheduling three notifications with the same id and
        // delay. Each one's message ends with its index.
        int testNotificationsIterationsCount = 2;
        for (int i = 0; i <= testNotificationsIterationsCount; i++)
        {
            PushNotificationsManager.Instance.ScheduleLocalNotification(
                LocalPushNotificationIds.NOTIFY_BASE_ATTACK,
                TimeSpan.FromSeconds(15),
                "Space Pioneer",
                "This is a test notification (" + i + ")");
        }
    }

    private void sendExamplePushCmd(string args)
    {
        // The notification fires after 15 seconds by default. A positive argument replaces the
        // delay and is appended to the message, so "push 30" schedules "... - after 30 sec." in 30
        // seconds, while 0 or text that fails to parse keeps 15.
        int notificationSeconds = 15;
        string notificationMessage = "This is a test notification";
        if (args.Length > 0)
        {
            int seconds = getIntFromArgs(args);
            if (seconds > 0)
            {
                notificationSeconds = seconds;
                notificationMessage += " - after " + notificationSeconds + " sec.";
            }
        }

        PushNotificationsManager.Instance.ScheduleLocalNotification(
            LocalPushNotificationIds.NOTIFY_TEST,
            TimeSpan.FromSeconds(notificationSeconds),
            "Space Pioneer",
            notificationMessage);
    }

    private void killPlayerCmd(string args)
    {
        GameObject player = GameObject.Find("Player");
        if (player == null){ return; }

        var playerHealth = player.GetComponent<PlayerHealthHandler>();
        // The player is killed by dealing the handler's own fatalDamage as a normal hit, rather
        // than by setting health directly.
        playerHealth.getHit(Vector3.forward, playerHealth.fatalDamage, DamageType.TYPE_DEFAULT);
    }

    private void turnOffCameraCmd(string args)
    {
        try
        {
            Camera camToTurnOff;
            // Arguments "1" to "4" pick a camera by its object name, and anything else uses
            // CameraMain.main. If the named object is missing, the resulting exception is caught
            // and logged below.
            switch (args)
            {
                case "1":
                    camToTurnOff = GameObject.Find("Main Camera").GetComponent<Camera>();
                    break;
                case "2":
                    camToTurnOff = GameObject.Find("UICamera").GetComponent<Camera>();
                    break;
                case "3":
                    camToTurnOff = GameObject.Find("IngameUICamera").GetComponent<Camera>();
                    break;
                case "4":
                    camToTurnOff = GameObject.Find("ShadowPass").GetComponent<Camera>();
                    break;
                default:
                    camToTurnOff = CameraMain.main;
                    break;
            }

            // The camera is saved before it is deactivated, because once inactive it can no longer
            // be found by name.
            cameraToTurnedOn = camToTurnOff;
            camToTurnOff.gameObject.SetActive(false);
        }
        catch (Exception e)
        {
            Debug.LogError("Console Command ERROR - no camera on scene: " + e);
        }
    }

    private void turnOnCameraCmd(string args)
    {
        try
        {
            // For "1" to "4", a name lookup happens only when no camera was saved. A camera saved
            // by turnOffCamera is therefore re-enabled whatever number is given, while the default
            // case always switches to CameraMain.main.
            switch (args)
            {
                case "1":
                    if (cameraToTurnedOn == null)
                        cameraToTurnedOn = GameObject.Find("Main Camera").GetComponent<Camera>();
                    break;
                case "2":
                    if (cameraToTurnedOn == null)
                        cameraToTurnedOn = GameObject.Find("UICamera").GetComponent<Camera>();
                    break;
                case "3":
                    if (cameraToTurnedOn == null)
                        cameraToTurnedOn = GameObject.Find("IngameUICamera").GetComponent<Camera>();
                    break;
                case "4":
                    if (cameraToTurnedOn == null)
                        cameraToTurnedOn = GameObject.Find("ShadowPass").GetComponent<Camera>();
                    break;
                default:
                    cameraToTurnedOn = CameraMain.main;
                    break;
            }

            cameraToTurnedOn.gameObject.SetActive(true);
        }
        catch (Exception e)
        {
            Debug.LogError("Console Command ERROR - no camera on scene: " + e);
        }
    }

    private void setLowQualityCmd(string args)
    {
        QualityManager.SetQualitySettings((int)QualityLevel.LOW);
    }

    private void setHighQualityCmd(string args)
    {
        QualityManager.SetQualitySettings((int)QualityLevel.HIGH);
    }

    private void setUnlitMaterialCmd(string args)
    {
        var shadera = Shader.Find("Unlit/Texture");

        // The renderers are found again on every call, so objects spawned since the last call are
        // included too.
        objectsOnTheScreen = FindObjectsOfType<MeshRenderer>();
        skinnedObjectsOnTheScreen = FindObjectsOfType<SkinnedMeshRenderer>();

        foreach (MeshRenderer mesh in objectsOnTheScreen)
        {
            // Reading .material gives each renderer its own material instance, so only these
            // renderers get the unlit shader and the shared material assets are left unchanged.
            mesh.material.shader = shadera;
        }
        foreach (SkinnedMeshRenderer mesh2 in skinnedObjectsOnTheScreen)
        {
            mesh2.material.shader = shadera;
        }
    }

    private void turnOffAnimationsCmd(string args)
    {
        animationsOfAllObjects = FindObjectsOfType<Animation>();
        foreach (Animation anim in animationsOfAllObjects)
        {
            anim.enabled = false;
        }
    }

    private void turnOnAnimationsCmd(string args)
    {
        // Only the animations disabled by turnOffAnimations are re-enabled. If that command never
        // ran, every Animation in the scene is found instead.
        if (animationsOfAllObjects == null)
        {
            animationsOfAllObjects = FindObjectsOfType<Animation>();
        }
        foreach (Animation anim in animationsOfAllObjects)
        {
            if(anim.gameObject != null)
            {
                anim.enabled = true;
            }
        }
    }

    private void unlockActiveSkillsCmd(string args)
    {
        GameData.Instance.unlockAllActiveSkills();
    }

    private void setArmourTierCmd(string args)
    {
        int newArmour = getIntFromArgs(args);
        GameData.Instance.playerArmourTier = newArmour;
        GameData.Instance.savePlayerData();
    }
    private void setRobotTierCmd(string args)
    {
        int newRobot = getIntFromArgs(args);
        GameData.Instance.robotTier = newRobot;
        GameData.Instance.savePlayerData();
    }

    void sendSwrveEvents(string args)
    {
        SwrveComponent.Instance.SDK.SendQueuedEvents();
    }
    

    private void crashlyticsCrashCmd(string args)
    {
        Fabric.Crashlytics.Crashlytics.Crash();
    }

    private void deeplinkCmd(string args)
    {
        Deeplink.Instance.execute(args, false);
    }  

    private void addStarsCmd(string args)
    {
        // Stars are granted from mission 0 upward, up to three per mission, counting only stars
        // not yet obtained. For example, "addStars 4" with star 1 of mission 0 already set fills
        // stars 0 and 2 of mission 0, then stars 0 and 1 of mission 1. Zero or a negative number
        // grants nothing.
        int starsToGrant = getIntFromArgs(args);
        int missionNo = 0;
        while (starsToGrant > 0)
        {
            for (int star = 0; star < 3 && starsToGrant > 0; star++)
            {
                if (!GameData.Instance.isMissionStarObtained(missionNo, star))
                {
                    GameData.Instance.setMissionStar(missionNo, star);
                    starsToGrant--;
                }
            }
            missionNo++;
        }
        GameData.Instance.savePlayerData();
    }

    void setStarsOnMissionCmd(string args)
    {
        // Two space-separated values are expected: the star count, capped at 3, and a 1-based
        // mission number, which is turned into the 0-based index used by the loop.
        var splitedargs = args.Split(new char[] { ' ' });
        int noOfStars = Mathf.Min(getIntFromArgs(splitedargs[0]), 3);
        int missionNo = getIntFromArgs(splitedargs[1]) - 1;
        int index = 0;
        // The index is increased until it reaches the mission. The inner loop then lowers the
        // count for every star slot it visits, whether that star was already obtained or not, so
        // the count reaches 0 and the outer loop ends. For example, "2 5" ensures stars 0 and 1 on
        // mission index 4. A mission number of 0 or lower skips the loop.
        while (noOfStars > 0 && missionNo >= 0)
        {
            if(missionNo != index)
            {
                index++;
                continue;
            }

            for (int star = 0; star < 3 && noOfStars > 0; noOfStars--, star++)
            {
                if (!GameData.Instance.isMissionStarObtained(index, star))
                {
                    GameData.Instance.setMissionStar(index, star);
                }
            }
        }
        GameData.Instance.savePlayerData();
    }

    void addGhostCmd(string args)
    {
        if (GhostController.Instance)
        {
            // At least one ghost is always spawned, so a missing argument, 0 or text that fails to
            // parse gives 1.
            int ghostCount = Mathf.Max(getIntFromArgs(args), 1);
            for (int i = 0; i < ghostCount; i++)
            {
                GhostController.Instance.spawnDebugGhost();
            }
        }
    }

    void removeGhostCmd(string args)
    {
        // The remove and kill commands act only when GameData reports at least one ghost and a
        // GhostController exists. The boolean passed to withdrawDebugGhost is false here and true
        // in the removeGhosts command.
        if (GameData.Instance.numberOfGhosts > 0 && GhostController.Instance)
        {
            GhostController.Instance.withdrawDebugGhost(false);
        }
    }

    void removeGhostsCmd(string args)
    {
        if (GameData.Instance.numberOfGhosts > 0 && GhostController.Instance)
        {
            GhostController.Instance.withdrawDebugGhost(true);
        }
    }

    void killGhostCmd(string args)
    {
        if (GameData.Instance.numberOfGhosts > 0 && GhostController.Instance)
        {
            GhostController.Instance.killDebugGhost();
        }
    }

    void cutscenesCmd(string args)
    {
        // With no argument, cutscenes flip from their current state. Otherwise any number above 0
        // enables them and anything else disables them.
        if(args.Length == 0)
            GameData.Instance.enableCutscenes(!GameData.Instance.shouldShowCutscene());
        else
            GameData.Instance.enableCutscenes(getIntFromArgs(args) > 0 ? true: false);
    }

    private void causeApplicationCrash(string args)
    {
        // Each call recurses with a string one character longer and has no base case, so it
        // returns only when the stack or memory runs out.
        if(string.IsNullOrEmpty(args))
        {
            causeApplicationCrash("x");
        }
        else
        {
            causeApplicationCrash(args + "x");
        }
    }

    void setLowResolution()
    {
        QualityManager.SetLowResolution(true);
    }

    void disableObjectsByName(string targetName)
    {
        // GameObject.Find returns only active objects, so disable and enable act on the first
        // active object with that name.
        GameObject target = GameObject.Find(targetName);
        if (target)
        {
            target.SetActive(false);
        }
    }

    void enableObjectsByName(string targetName)
    {
        GameObject target = GameObject.Find(targetName);
        if (target)
        {
            target.SetActive(true);
        }
    }

    void swimDebug()
    {
        // The debug GUI component is attached to the main camera's object, so it lives only as
        // long as that camera does.
        CameraMain.main.gameObject.AddComponent<SWIMDebugOnGUI>();
    }

    void unlockAchievementCmd(string args)
    {
        // The short lowercase name typed in the console is mapped to a fixed achievement id. Any
        // other text only logs a warning.
        switch (args)
        {
            case "rookie":
                SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_ROOKIE");
                break;
            case "hunter":
                SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_HUNTER");
                break;
            case "realpioneer":
                SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_REALPIONEER");
                break;
            case "explorer":
                SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_EXPLORER");
                break;
            case "pragmatic":
                SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PRAGMATIC");
                break;
            default:
                Debug.LogWarning("There is no this type of achievement");
                break;
        }
    }

    void adsDebug(string args)
    {
        GameObject debug = new GameObject("AdsDebug");
        debug.AddComponent<AdsDebugGUI>();
    }

    void showRewardVideo(string args)
    {
        // When no AdvertisementManager exists yet, a minimal one is created and no ad is shown
        // during this call. Running the command again shows the ad.
        if (AdvertisementManager.Instance == null)
        {
            AdsDebugGUI.CreateMinimalAdsManager();
        }
        else
        {
            AdvertisementManager.Instance.ShowRewardedVideo((success) => { });
        }
    }

    void showInterstitialVideo(string args)
    {
        if (AdvertisementManager.Instance == null)
        {
            AdsDebugGUI.CreateMinimalAdsManager();
        }
        else
        {
            AdvertisementManager.Instance.ShowInterstitial((success) => { });
        }
    }

    void setRealAds(string args)
    {
        // A static test device id is overwritten with a fixed value, which affects every ad
        // request made afterwards.
        AdvertisementManager.TestDeviceId = "REAL";
    }

    private void FakeBuyCmd()
    {
        string newProductId = "com.fennoren.outerpioneer.wel_off_3";
        // The product is looked up by a fixed store id and passed to ShopManager's normal purchase
        // path.
        Product product = ShopManager.Instance.GetProduct(newProductId);
        ShopManager.Instance.InitiatePurchaseOnShopManager(product);
    }

    private void FakeRestorCmd()
    {
        List<string> testingProducts = new List<string>
        {
            "com.fennoren.outerpioneer.ext_off_2",
            "com.fennoren.outerpioneer.ext_off_3",
            "com.fennoren.outerpioneer.ext_off_4",
            "com.fennoren.outerpioneer.ext_off_5",
        };

        // The fade overlay is activated only when a FadeManager exists.
        if(FadeManager.Instance)
            FadeManager.Instance.Fade.SetActive(true);

        for (int i = 0; i < testingProducts.Count; i++)
        {
            // The fake and restore flags are set again before every purchase is started, so each
            // of the four products goes through the purchase path with both flags on.
            ShopManager.Instance.IsFakePurchase = true;
            ShopManager.Instance.IsRestore = true;
            ShopManager.Instance.InitiatePurchaseOnShopManager(ShopManager.Instance.GetProduct(testingProducts[i]));
        }
    }

    public void ConsumeFakeRestore(PurchaseEventArgs fakeArgs)
    {
        // The purchase arguments are not read, and every call turns on the new restore offer.
        GameData.Instance.TurnOnNewOfferForRestore();
    }

    public void RepeatAutoRestoreCmd()
    {
        Utils.repeatAutoRestore();
    }

    private void ShowWelcOfferCmd()
    {
        // The popup comes from the menu's MenuStateManager, so the menu scene must be loaded. Only
        // the main object of the popup is activated.
        GameObject mm = FindObjectOfType<MenuStateManager>().ShopOfferPopup.MainObject;
        if (mm != null)
        {
            mm.SetActive(true);
        }
    }

    void openBaseBuilding()
    {
        TransitionManager.Instance.transitionTo("BaseBuilding");
    }

    void setTimeScale(string args)
    {
        float timeScale = getFloatFromArgs(args);
        // Text that fails to parse gives 0, and a time scale of 0 stops all scaled time, so
        // "timeScale 1" is needed to resume normal speed.
        Time.timeScale = timeScale;
    }

    void setFPS(string args)
    {
        int fps = getIntFromArgs(args);
        Application.targetFrameRate = fps;
    }

    void delayedNativePopup1()
    {
        // Invoke finds its target by name after 3 seconds, so renaming nativePopup1 or
        // nativePopup2 breaks these commands without any compile error.
        Invoke("nativePopup1", 3);
    }

    void delayedNativePopup2()
    {
        Invoke("nativePopup2", 3);
    }
    // test native popup with only ok button
    void nativePopup1()
    {
        // A test popup with a single Ok action and an empty dismiss listener.
        var popup = new MNPopup("Test Title", "Lorem ipsum test message");
        popup.AddAction("Ok", () =>
        {
        });

        popup.AddDismissListener(() =>
        {
        });
        popup.Show();
    }

    //test native popup with yes and no buttons
    void nativePopup2()
    {
        // The same as nativePopup1, but with Yes and No actions, all handlers empty.
        var popup = new MNPopup("Test Title", "Lorem ipsum test message");
        popup.AddAction("Yes", () =>
        {
        });
        popup.AddAction("No", () =>
        {
        });

        popup.AddDismissListener(() =>
        {
        });
        popup.Show();
    }

    private void spawnGoblin()
    {
        if (LevelController.Instance)
        {
            // spawnPercent on the level's GoblinSpawner is set to 1 before calling
            // TryToSpawnGoblin with 0.0f. The new value stays on the spawner after this call.
            GoblinSpawner gSpawner = LevelController.Instance.GetComponent<GoblinSpawner>();
            gSpawner.spawnPercent = 1;
            gSpawner.TryToSpawnGoblin(0.0f);
        }
    }

    public void setActiveWeapon(string args)
    {
        int arg = getIntFromArgs(args);
        // The parsed integer is cast directly to WeaponIds, so the number must match an existing
        // enum value. An argument that fails to parse gives the value 0.
        GameData.Instance.setActiveWeapon((WeaponIds)arg);
        GameData.Instance.savePlayerData();
    }


    void swrvePopupsCmd(string args)
    {
        int intValue = 1;
        // TryParse writes 0 when parsing fails, which replaces the initial 1. Popups are therefore
        // disabled by 0, by an empty argument and by any text that fails to parse, and enabled by
        // any other integer.
        int.TryParse(args, out intValue);

        GameData.Instance.swrvePopupsDisabled = intValue == 0;
        
        GameData.Instance.savePlayerData();
    }

    private void dirCmd(string args)
    {
        // The argument is appended directly to Application.dataPath with no separator added, so a
        // subfolder must be given with its leading slash, for example "dir /Resources".
        String pathDir = Application.dataPath + args;
        string[] fileEntries = Directory.GetFiles(pathDir);

        foreach (string fileName in fileEntries)
        {
        }
    }

    void hordeCmd(string args)
    {
        // Starts the current horde live event as the live-events screen does.
        LiveEventsController.Instance.playLiveEvent(LiveEventsController.Instance.getEvents(true).Find(e => e.eventType == "HORDE"));
    }
}
