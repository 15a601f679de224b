/*
 * Runs the live events panel. Generate polls once a second until the tournament request has
 * completed, then does one of two things: it builds one tile per horde or boss-fight event, with a
 * next-event tile last, or it hands over to a coroutine that polls for end-of-tournament rewards.
 * Enabling the panel starts this process, and disabling it destroys the tiles and the info panel
 * and stops both coroutines. Tiles call CheckIfWaitingForRewardsIsToBeDisplayed as they expire,
 * and the panel then either waits for rewards or rebuilds the tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a planet with the resource path of the environment prefab used for it.
/// </summary>
[Serializable]
public class LiveEventHordeEnvironmentPrefabConfig
{
    public PlanetIds PlanetId;
    public String EnvironmentPrefabPath;
}

public class LiveEventsPanelHandler : MonoBehaviour
{
    public Canvas MainCanvas;

    public LiveEventChestSwitchHandler ChestsSwitcherHandler;

    public GameObject tileContainer;
    public LiveEventsTileHandler hordeTilePrefab;
    public LiveEventsTileHandler bossFightTilePrefab;
    public LiveEventsTileHandler nextEventTilePrefab;
    public LiveEventsEntrancePopupHandler EntranceFeePopup;
    public GameObject LoadingImage;
    public GameObject LiveEventHordeSeasonEndPopup;
    public GameObject WaitingForRewardsPanel;
    public RankPointsHandler rankPointsHandler;

    [Header("Horde Visual Elements")]
    public LiveEventHordeEnvironmentPrefabConfig[] LiveEventHordeEnvironments;
    public String[] LiveEventHordeEnemiesForLevelPrefabPath;

    [Header("BossFight Visual Elements")]
    public LiveEventHordeEnvironmentPrefabConfig[] LiveEventBossFightEnvironments;
    public String[] LiveEventBossFightEnemiesForLevelPrefabPath;

    [Header("Other Settings")]
    public Sprite CoinsCurrencySprite;
    public Sprite GemsCurrencySprite;

    /// <summary>
    /// Holds the created tile objects in layout order, with the next-event tile last; it stays null
    /// until Generate builds tiles, and entries compare equal to null once Unity has destroyed
    /// them.
    /// </summary>
    private List<GameObject> _tiles;

    [HideInInspector]
    public LiveEventsInfoPanelHandler CurrentInfoPanel;

    public LiveEventsAllBackgroundsHandler HordeBackgroundsHandler;
    public LiveEventsAllBackgroundsHandler BossFightsBackgroundsHandler;

    /// <summary>
    /// Time of the last SWIM message request, with -1 meaning none has been sent; it is not reset
    /// on disable, so the throttle carries over when the panel is reopened.
    /// </summary>
    private long LastSwimCheck = -1;

    IEnumerator Generate()
    {
         // Set only on the two paths that end the coroutine.
         bool firstFrameSkipped = false;

         // Keep trying until the tiles are generated or the rewards check is started
         while (!firstFrameSkipped)
         {
             if (LiveEventsController.Instance.isRequestTournamentsCompleted())
             {
                 // We can check for results availability only if there are no rewards to be received
                 if (GameData.Instance.getLastTournamentEndTimestamp()<= 0 && GameData.Instance.GetTournamentEndMessages().Count == 0)
                 {
                     WaitingForRewardsPanel.SetActive(false);

                     // Get available events
                     List<LiveEvent> availableEvents = LiveEventsController.Instance.getEvents(true);
                     // With zero events the loop falls through to the loading image and tries
                     // again after a second.
                     if (availableEvents.Count > 0)
                     {
                         _tiles = new List<GameObject>();

                         // Button IDs start at 1 and increase only for tiles that were actually
                         // created.
                         int tileButtonsId = 0;

                         for (int i = 0; i < availableEvents.Count; i++)
                         {
                             GameObject newTile = null;

                             if (availableEvents[i].eventType == "HORDE")
                             {
                                 LiveEventsHordeTileHandler tile = (LiveEventsHordeTileHandler)Instantiate(hordeTilePrefab, tileContainer.transform);
                                 tile.SetEvent(availableEvents[i], this);
                                 tile.SetButtonsID(++tileButtonsId);
                                 newTile = tile.gameObject;
                             }
                             else if (availableEvents[i].eventType == "BOSSFIGHT")
                             {
                                 LiveEventsBossFightTileHandler tile = (LiveEventsBossFightTileHandler)Instantiate(bossFightTilePrefab, tileContainer.transform);
                                 tile.SetEvent(availableEvents[i], this);
                                 tile.SetButtonsID(++tileButtonsId);
                                 newTile = tile.gameObject;
                             }


                             if (newTile != null)
                             {
                                 RectTransform tileTransform = newTile.GetComponent<RectTransform>();
                                 // Position comes from the event's index, so events at indices 0,
                                 // 1 and 2 sit at x = 0, 450 and 900, and an event of another type
                                 // leaves its slot empty.
                                 tileTransform.anchoredPosition = new Vector3(i * 450, 0, 0);
                                 _tiles.Add(newTile);
                             }
                         }

                         LiveEventsNextEventTileHandler tilePlaceholder = (LiveEventsNextEventTileHandler)Instantiate(nextEventTilePrefab, tileContainer.transform);
                         // Passes null because the next-event tile chooses its own event from the
                         // controller.
                         tilePlaceholder.SetEvent(null, this);
                         RectTransform placeholderTileTransform = tilePlaceholder.GetComponent<RectTransform>();
                         // The next-event tile goes after the last created tile, based on the tile
                         // count rather than the event count.
                         placeholderTileTransform.anchoredPosition = new Vector3(_tiles.Count * 450, 0, 0);
                         _tiles.Add(tilePlaceholder.gameObject);

                         firstFrameSkipped = true;
                         LoadingImage.SetActive(false);
                         yield break;
                     }
                 }
                 else
                 {
                     // If player doesn't have rewards to receive, but there are some on the way (not received yet), we display different 
                     // popup. Handled by next if
                     if (GameData.Instance.GetTournamentEndMessages().Count == 0)
                     {
                         WaitingForRewardsPanel.SetActive(true);
                         LoadingImage.SetActive(false);
                     }
                     else
                     {
                         WaitingForRewardsPanel.SetActive(false);
                         LoadingImage.SetActive(false);
                     }

                     // Player has some rewards to receive - keep checking for rewards, don't generate tiles at all
                     StartCheckingForRewardsAvailability();
                     firstFrameSkipped = true;
                     yield break;
                 }
             }

             LoadingImage.SetActive(true);
             yield return new WaitForSeconds(1f);
         }
    }

    public void ReGenerate()
    {
        // When no events are cached, a new tournament request is sent; Generate then waits for
        // isRequestTournamentsCompleted before it reads the list again.
        List<LiveEvent> availableEvents = LiveEventsController.Instance.getEvents(true);

        if (availableEvents.Count == 0)
        {
            LiveEventsController.Instance.requestTournaments(0f);
        }

        StartCoroutine(Generate());
    }

    void OnEnable()
    {
        // Turns off the no-leaderboards camera object of every background in both handlers before
        // tiles are rebuilt.
        for (int i = 0; i < HordeBackgroundsHandler.Backgrounds.Length; i++)
        {
             HordeBackgroundsHandler.Backgrounds[i].NoLeaderboardsCameraObject.SetActive(false);
        }

        for (int i = 0; i < BossFightsBackgroundsHandler.Backgrounds.Length; i++)
        {
             BossFightsBackgroundsHandler.Backgrounds[i].NoLeaderboardsCameraObject.SetActive(false);
        }

        ReGenerate();

        SWRVE.SendEvent("menu.enterLiveEvent", null);
    }

    public void OnDisable()
    {
        if (_tiles != null)
        {
            for (int i = 0; i < _tiles.Count; i++)
            {
                if (_tiles[i] != null)
                {
                    Destroy(_tiles[i]);
                }
            }
        }

        if (CurrentInfoPanel != null)
        {
            Destroy(CurrentInfoPanel.gameObject);
        }

        EntranceFeePopup.gameObject.SetActive(false);

        // Stops Generate and the rewards polling, so the next OnEnable starts again from
        // ReGenerate.
        StopAllCoroutines();
    }

    public void CheckIfWaitingForRewardsIsToBeDisplayed()
    {
        int destroyedTilesCount = 0;
        int toBeDestroyedTilesCount = 0;
        for (int i = 0; i < _tiles.Count; i++)
        {
            if (_tiles[i] == null)
            {
                destroyedTilesCount++;
            }
            else
            {
                if (_tiles[i].GetComponent<LiveEventsTileHandler>().GetIsToBeDestroyed())
                {
                    toBeDestroyedTilesCount++;
                }
            }            
        }

        // Triggers only when every tile but one is already destroyed and that one is marked to be
        // destroyed; for example, with three tiles, two null and one marked, the count test is 2
        // == 3 - 1.
        if (destroyedTilesCount == _tiles.Count - 1 && toBeDestroyedTilesCount == 1)
        {
            // A positive last tournament end timestamp means a result is still due, so the panel
            // waits for rewards instead of rebuilding.
            if (GameData.Instance.getLastTournamentEndTimestamp() > 0)
            {
                WaitingForRewardsPanel.SetActive(true);
                LoadingImage.SetActive(false);
                StartCheckingForRewardsAvailability();
            }
            else
            {
                LoadingImage.SetActive(true);
                WaitingForRewardsPanel.SetActive(false);
                LiveEventsController.Instance.requestTournaments(0f);
                // Generate shows the loading image and retries every second until the new request
                // completes.
                StartCoroutine(Generate());
            }
        }
    }

    IEnumerator CheckingForResultsAvailability()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);

        while (true)
        {
            // We need to wait for SWIM end call to get all results
            // First check whether results contain tournament end messages - if yes, show the season end popup
            if (GameData.Instance.GetTournamentEndMessages().Count > 0)
            {
                // End of Horde times is not Horde specific - it's live events in general - trying to make it not too Horde-like in events themselves
                if (!LiveEventHordeSeasonEndPopup.activeInHierarchy)
                {
                    WaitingForRewardsPanel.SetActive(false);
                    LiveEventHordeSeasonEndPopup.SetActive(true);
                }
                yield break;
            }
            else
            {
                long spareSeconds = 3600; // Give some time to server to procceed end of event
                long currentTimestamp = Utils.getSystemTimestamp();
                // Polling runs every second, so messages are requested on the first pass and after
                // that only once more than 30 seconds have passed, roughly every 31 seconds.
                if (LastSwimCheck == -1 || currentTimestamp - LastSwimCheck > 30)
                {
                    SWIMManager.RequestGetMessages();
                    LastSwimCheck = currentTimestamp;
                }

                long diff = currentTimestamp - GameData.Instance.getLastTournamentEndTimestamp();
                // For example, with a last end timestamp of 1000 and the current time at 4600,
                // diff is 3600 and local end messages are built.
                if (diff >= spareSeconds)
                {
                    // None of events got TOURNAMENT_END message - most probably due to dev build. Try to use any saved events from last ones to simulate an end of the event
                    List<PlayerData.LastTournamentResult> lastTournPlayerResults = GameData.Instance.getLastLiveEventTournamentsResults();
                    if (lastTournPlayerResults.Count > 0)
                    {
                        bool fakeResultsAvailable = false;
                        for (int i = 0; i < lastTournPlayerResults.Count; i++)
                        {
                            // Only saved results with a position above -1 become messages, each
                            // with event level i + 1 and the name FakeResult_ followed by i.
                            if (lastTournPlayerResults[i].playerPosition > -1)
                            {
                                SWIMManager.TournamentEndMessage message = new SWIMManager.TournamentEndMessage();
                                message.bp = lastTournPlayerResults[i].playerPosition;
                                message.sv = lastTournPlayerResults[i].playerScore;
                                message.tid = lastTournPlayerResults[i].tournamentId;
                                message.n = "FakeResult_" + i;
                                message.tcfg = new SWIMManager.TournamentCustomConfig();

                                message.tcfg.eventLevel = i + 1; // Level is hardcoded
                
                                GameData.Instance.AddTournamentEndMessage(message);

                                fakeResultsAvailable = true;
                            }
                        }

                        if (fakeResultsAvailable)
                        {
                            // Clearing and saving the stored results keeps them from being turned
                            // into messages twice; on the next pass the queued messages open the
                            // season end popup.
                            GameData.Instance.clearLastLiveEventTournamentsResults();
                            GameData.Instance.savePlayerData();
                        }
                    }
                }

                yield return wait;
            }
        }
    }

    public void StartCheckingForRewardsAvailability()
    {
        StartCoroutine(CheckingForResultsAvailability());
    }
}
