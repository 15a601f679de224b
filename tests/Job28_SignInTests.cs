using System;
using Facebook.Unity;
using GooglePlayGames;
using Swim.Social;
using Swim.Social.Internal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Job 28: from the start the game connects to the SWIM server stand-in and checks in; the main menu's
/// Facebook button signs in and puts the Facebook network on the account; a scene transition syncs the
/// profile up, and another device signing in with the same Facebook account downloads it.
/// </summary>
public class Job28_SignInTests
{
    /// <summary>The main menu's state manager without its menu start (panels, tutorials); its Update and buttons run as written.</summary>
    class MainMenuState : MenuStateManager
    {
        protected override void Start() { }
    }

    /// <summary>The main menu scene's state manager with its popup, as the scene holds them.</summary>
    static MenuStateManager MainMenu()
    {
        var popup = Job29_MenusAndTransitionsTests.Popup<PopupHandler>();
        var menuObject = new GameObject("MenuStateManager");
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<MainMenuState>();
        menu.PopupScreen = popup;
        var shop = new GameObject("ShopPanel");
        shop.SetActive(false);
        menu.ShopPanelHandler = shop.AddComponent<ShopPanelHandler>();
        menuObject.SetActive(true);
        return menu;
    }

    static GameServer.Player Me() => GameServer.FindPlayer((uint)SocialSDK.Instance.AccountID);

    [Fact]
    public void FacebookSignInSyncsTheProfileAndAnotherDeviceDownloadsIt()
    {
        GameServer.Reset();
        FB.LogOut();
        FBStandIn.UserId = "fb-job28";
        try
        {
            // Device 1: the start connects and checks in as a guest.
            string device1 = GameRun.NewProfileFolder();
            Assert.Equal("Intro", GameRun.StartNewProcess(device1));
            Assert.Equal(EConnectionState.CheckedIn, SocialSDK.Instance.ConnectionState);
            int guest = SocialSDK.Instance.AccountID;
            Assert.True(guest > 0);
            Assert.Equal(guest, GameData.Instance.GetLastValidSWIMAccountID());
            Assert.Empty(Me().Networks);
            Assert.Equal(GameData.Instance.getPlayerName(), Me().Name); // the game names its new account

            GameRun.Type("unLvl 2");
            GameRun.Type("addCoins 777");
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // The menu's Facebook button: sign-in, then the Facebook network is added to the account.
            var menu = MainMenu();
            menu.ToggleFacebookLoginLogout();
            EngineLoop.RunFrames(30);
            Assert.True(FBManager.IsLoggedIn);
            Assert.Equal("fb-job28", GameData.Instance.GetPlayerFaceBookID());
            Assert.Equal(guest, SocialSDK.Instance.AccountID);
            Assert.Contains(Me().Networks, n => n.NetworkType == (byte)ENetworkType.Facebook && n.NetworkId == "fb-job28");
            Assert.Null(Me().Package);

            // Leaving the menu for a game scene syncs the profile up.
            GameRun.Type("openBaseBuilding");
            EngineLoop.RunFrames(60);
            string uploaded = GameData.Instance.getPlayerDataAsBase64();
            Assert.Equal(uploaded, Me().Package);
            // Back to the menu within the minute: the sync is rate-limited, the server keeps the first upload.
            GameRun.Type("addCoins 1");
            GameRun.Type("unLvl 1");
            EngineLoop.RunFrames(60);
            Assert.Equal(uploaded, Me().Package);
            Assert.Equal(0, EngineLoop.ExceptionCount);

            // Device 2: a fresh install checks in as another guest; the Facebook account is someone else's.
            FB.LogOut();
            Assert.Equal("Intro", GameRun.StartNewProcess(GameRun.NewProfileFolder()));
            Assert.NotEqual(guest, SocialSDK.Instance.AccountID);
            Assert.Equal(0, GameData.Instance.getCoins());
            menu = MainMenu();
            menu.ToggleFacebookLoginLogout();
            EngineLoop.RunFrames(30);
            Assert.Equal("FACEBOOK_PROGRESS_POPUP", menu.PopupScreen.name);

            // "Yes": continue with the remote progress.
            menu.PopupScreen.OnOkClick();
            EngineLoop.RunFrames(120);
            Assert.Equal(guest, SocialSDK.Instance.AccountID);
            Assert.Equal(777, GameData.Instance.getCoins()); // as uploaded, before the later coin
            Assert.Equal("fb-job28", GameData.Instance.GetPlayerFaceBookID());

            // Device 1 again: its Facebook session is still on, so the start checks in with the Facebook network.
            FB.LogInWithReadPermissions();
            Assert.Equal("MainMenu", GameRun.StartNewProcess(device1));
            Assert.True(FBManager.IsLoggedIn);
            Assert.Equal("fb-job28", SWIMManager.Instance.ConnectionService.DefaultNetworkIdToCheckin);
            Assert.Equal(guest, SocialSDK.Instance.AccountID);
        }
        finally
        {
            FBStandIn.UserId = null;
            FB.LogOut();
        }
    }

    [Fact]
    public void AnotherDeviceTakingTheAccountShowsThePopupAndReconnectChecksInAgain()
    {
        GameServer.Reset();
        GameRun.StartNewProcess(GameRun.NewProfileFolder());
        GameRun.Type("unLvl 1");
        var menu = MainMenu();
        EngineLoop.RunFrames(2);
        int account = SocialSDK.Instance.AccountID;

        GameServer.CheckInFromAnotherDevice((uint)account, "another-device");
        EngineLoop.RunFrames(5);
        Assert.Equal(EConnectionState.Disconnected, SocialSDK.Instance.ConnectionState);
        Assert.Equal(EErrorType.CheckInFromAnotherDevice, SocialSDK.Instance.CurrentCriticalError);
        Assert.Equal("OTHER_ACCOUNT_LOGGEDIN", menu.PopupScreen.name);
        Assert.True(menu.PopupScreen.IsOpened());

        // "Reconnect": the game restarts the SDK, checks in to its account again and reloads the menu.
        menu.PopupScreen.OnOkClick();
        EngineLoop.RunFrames(60);
        Assert.Equal(EConnectionState.CheckedIn, SocialSDK.Instance.ConnectionState);
        Assert.False(SocialSDK.Instance.HasCriticalError);
        Assert.Equal(account, SocialSDK.Instance.AccountID);
        Assert.Equal(0, EngineLoop.ExceptionCount);
    }

    [Fact]
    public void ServerLostInTheMenuHoldsFacebookSignInBehindARetryThatReconnects()
    {
        GameServer.Reset();
        FB.LogOut();
        FBStandIn.UserId = "fb-job28-retry";
        try
        {
            GameRun.StartNewProcess(GameRun.NewProfileFolder());
            GameRun.Type("skiptut");
            var menu = MainMenu();
            int account = SocialSDK.Instance.AccountID;

            GameServer.Reachable = false;
            Assert.True(EngineLoop.RunUntil(() => SocialSDK.Instance.ConnectionState == EConnectionState.WaitingForManualReconnect, 600));
            GameServer.Reachable = true;

            // The Facebook button shows the connection popup instead of signing in.
            menu.ToggleFacebookLoginLogout();
            Assert.False(FBManager.IsLoggedIn);
            Assert.Equal("SWIM_MAITANANCE", menu.PopupScreen.name);

            // "Retry" reconnects to the same account; the button then signs in.
            menu.PopupScreen.OnOkClick();
            Assert.True(EngineLoop.RunUntil(() => SocialSDK.Instance.ConnectionState == EConnectionState.CheckedIn, 120));
            Assert.Equal(account, SocialSDK.Instance.AccountID);
            menu.ToggleFacebookLoginLogout();
            EngineLoop.RunFrames(30);
            Assert.Contains(Me().Networks, n => n.NetworkId == "fb-job28-retry");
            Assert.Equal(0, EngineLoop.ExceptionCount);
            menu.PopupScreen.ClosePopup(); // not left open for the next test's reset
        }
        finally
        {
            GameServer.Reachable = true;
            FBStandIn.UserId = null;
            FB.LogOut();
        }
    }

    [Fact]
    public void ServerMessagesAreDeletedThenCarriedOutByTheGame()
    {
        GameServer.Reset();
        GameRun.StartNewProcess(GameRun.NewProfileFolder());
        var me = Me();
        int coins = GameData.Instance.getCoins();
        GameServer.PostMessage(me.AccountId, "gift", "{\"op\":\"add-gold\",\"prms\":{\"v\":50}}", true);
        GameServer.PostMessage(me.AccountId, "control:tournament-end", "{\"tid\":7,\"n\":\"Cup\",\"lid\":1,\"sv\":900,\"bp\":2}", true);

        // Messages are fetched once the menu's deeplink handler is there to carry them out.
        new GameObject("Deeplink", typeof(Deeplink));
        EngineLoop.RunFrames(10);
        Assert.Empty(me.Inbox);
        Assert.Equal(coins + 50, GameData.Instance.getCoins());
        var end = Assert.Single(GameData.Instance.GetTournamentEndMessages());
        Assert.Equal(7, end.tid);
        Assert.Equal(2, end.bp);
    }

    [Fact]
    public void PlayGamesSignInFailsByDefaultAndAFailureStopsTheAutomaticSignIn()
    {
        PlayGamesStandIn.AllowSignIn = false;
        try
        {
            string folder = GameRun.NewProfileFolder();
            GameRun.StartNewProcess(folder);
            Assert.False(PlayGamesPlatform.Instance.IsAuthenticated());
            Assert.True(GameData.Instance.GetDoNotAutomaticallyAuthGooglePlay());

            // Once failed, the next start does not sign in by itself even where it would work.
            PlayGamesStandIn.AllowSignIn = true;
            GameRun.StartNewProcess(folder);
            Assert.False(PlayGamesPlatform.Instance.IsAuthenticated());

            GameRun.StartNewProcess(GameRun.NewProfileFolder());
            Assert.True(PlayGamesPlatform.Instance.IsAuthenticated());
            Assert.False(GameData.Instance.GetDoNotAutomaticallyAuthGooglePlay());
            GameRun.Type("unlockAchievement rookie");
            Assert.Contains("ACHIEVEMENT_ID_ROOKIE", PlayGamesPlatform.Instance.UnlockedAchievements);
        }
        finally
        {
            PlayGamesStandIn.AllowSignIn = false;
        }
    }
}
