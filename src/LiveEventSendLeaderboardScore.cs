/*
 * Submits the player's live event time to the tournament leaderboards, then shows how their local
 * leaderboard position changed. sendScore starts a chain of coroutines and callbacks that finds or
 * joins the player's local leaderboard and reads the starting position. The chain then posts the
 * score to the global board and then the local board, reads the new position, saves the result and
 * loads nearby players. Each failed step reruns itself after one second of real time. The continue
 * button stays greyed out until the chain ends or the event is nearly over, and Update starts the
 * swap animation once the players are loaded and the popup is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventSendLeaderboardScore : MonoBehaviour
{
    public LiveEventTimer liveEventTimer;

    [Header("Leaderboards Popup")]
    public LeaderboardHandler leaderboardHandler;
    public GameObject leaderboardsResultPopup;
    public LeaderboardsResultPopup leaderboardsResultPopupScript;
    public GameObject leaderboardsTournamentOverInfo;

    [Header("Continue Button")]
    public DelayedButton continueButton;
    public Image continueButtonImage;
    public Image continueButtonImageTop;
    /// <summary>
    /// The button's original look is cached in Start so that setContinueButtonState can restore it
    /// after greying it out.
    /// </summary>
    Color _continueButtonImageColor;
    Color _continueButtonImageTopColor;
    Material _continueButtonImageTopMaterial;

    LiveEvent _liveEvent;
    /// <summary>
    /// Set when nearby players are loaded; Update uses it up once to start the swap animation.
    /// </summary>
    bool _sendScoreCompleted;
    int _localLeaderboardId;
    /// <summary>
    /// Positions on the local leaderboard before and after the score is sent, or -1 when no player
    /// record came back.
    /// </summary>
    int _initialPlayerLeaderboardPosition;
    int _currentPlayerLeaderboardPosition;

    public void Start()
    {
        _liveEvent = GameData.Instance.getSessionLiveEvent();
        // Colors and material are cached before the first disable, because disabling overwrites
        // them and enabling reads them back from this cache.
        _continueButtonImageColor = continueButtonImage.color;
        _continueButtonImageTopColor = continueButtonImageTop.color;
        _continueButtonImageTopMaterial = continueButtonImageTop.material;
        setContinueButtonState(false);
    }

    void Update()
    {
        // The animation waits for both the loaded players and an active popup, so it never starts
        // on a hidden popup; clearing the flag makes it run only once.
        if (_sendScoreCompleted && leaderboardsResultPopup.gameObject.activeSelf)
        {
            _sendScoreCompleted = false;
            leaderboardsResultPopupScript.startSwapAnimation(_initialPlayerLeaderboardPosition, _currentPlayerLeaderboardPosition);
        }
    }

    void setContinueButtonState(bool state)
    {
        continueButton.interactable = state;
        if (state)
        {
            continueButtonImage.color = _continueButtonImageColor;
            continueButtonImageTop.color = _continueButtonImageTopColor;
            continueButtonImageTop.material = _continueButtonImageTopMaterial;
        }
        else
        {
            // In the disabled look each color becomes its own grayscale value at alpha 0.33, and
            // the top image loses its material, which enabling puts back.
            continueButtonImage.color = new Color(_continueButtonImageColor.grayscale, _continueButtonImageColor.grayscale, _continueButtonImageColor.grayscale, 0.33f);
            continueButtonImageTop.color = new Color(_continueButtonImageTopColor.grayscale, _continueButtonImageTopColor.grayscale, _continueButtonImageTopColor.grayscale, 0.33f);
            continueButtonImageTop.material = null;
        }
    }

    void requestLocalPlayersCompleted(List<LeaderboardPlayer> players)
    {
        _sendScoreCompleted = true;
        // The rows are placed first; Update then animates between the old and new positions.
        leaderboardsResultPopupScript.swapPlayerPosition(players, _initialPlayerLeaderboardPosition, _currentPlayerLeaderboardPosition);
    }

    void requestLocalPlayers()
    {
        leaderboardHandler.SetThrobberActive(false);
        leaderboardHandler.SetTournamentId(_liveEvent.tournamentId);
        leaderboardHandler.SetLocalLeaderboardId(_localLeaderboardId);
        leaderboardHandler.RequestLocalPlayers(requestLocalPlayersCompleted);
    }

    void getPlayerCurrentLeaderboardPositionCompleted(bool success, PlayerRecord playerRecord)
    {
        if (!success)
        {
            // A failed position lookup is retried after one second, and this repeats as often as
            // it fails.
            StartCoroutine(getPlayerCurrentLeaderboardPosition(1.0f));
            return;
        }

        _currentPlayerLeaderboardPosition = playerRecord == null ? -1 : playerRecord.Position;

        // Save the results to the game's data so they can be displayed during the victory screen
        int playerLeaderboardScore = (int)(liveEventTimer.getTime() * 100f);
        // The saved score is the timer in hundredths of a second, truncated: 65.437 s becomes
        // 6543.
        GameData.Instance.setLastLiveEventTournamentResult(_liveEvent.tournamentId, _liveEvent.eventLevel, _currentPlayerLeaderboardPosition, playerLeaderboardScore);

        // Continue is enabled before the nearby players finish loading, so the player can leave
        // while the popup is still filling.
        setContinueButtonState(true);
        requestLocalPlayers();
    }

    IEnumerator getPlayerCurrentLeaderboardPosition(float delay=0)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getPlayerScore(_localLeaderboardId, getPlayerCurrentLeaderboardPositionCompleted);
    }

    void sendLocalLeaderboardScoreCompleted(bool success)
    {
        if (!success)
        {
            StartCoroutine(sendLocalLeaderboardScore(1.0f));
            return;
        }

        // The local score was accepted, so the new position is read with no delay.
        StartCoroutine(getPlayerCurrentLeaderboardPosition());
    }

    IEnumerator sendLocalLeaderboardScore(float delay = 0)
    {
        // Real-time waiting keeps the retry delay working even when Time.timeScale is changed.
        yield return new WaitForSecondsRealtime(delay);

        float timeLeftForEventToEnd = LiveEventsController.Instance.getRemainingTimeOfCurrentEvent();
        // With under three seconds left, or no stored end timestamp, no score is sent: the
        // tournament-over note is shown and Continue is enabled, which ends the chain without
        // saving a result or loading players.
        if (timeLeftForEventToEnd < 3.0f || GameData.Instance.getLiveEventEndTimestamp() <= 0)
        {
            leaderboardsTournamentOverInfo.SetActive(true);
            leaderboardHandler.SetThrobberActive(false);
            setContinueButtonState(true);
            yield break;
        }

        int playerLeaderboardScore = (int)(liveEventTimer.getTime() * 100f);
        LeaderboardController.Instance.setScore(_localLeaderboardId, playerLeaderboardScore, sendLocalLeaderboardScoreCompleted);
    }

    void sendGlobalLeaderboardScoreCompleted(bool success)
    {
        if (!success)
        {
            StartCoroutine(sendGlobalLeaderboardScore(1.0f));
            return;
        }

        // Once the global score is accepted, the same score goes to the local board.
        StartCoroutine(sendLocalLeaderboardScore());
    }

    IEnumerator sendGlobalLeaderboardScore(float delay = 0)
    {
        yield return new WaitForSecondsRealtime(delay);
        int playerLeaderboardScore = (int)(liveEventTimer.getTime() * 100f);
        LeaderboardController.Instance.setScore(_liveEvent.globalLeaderboardId, playerLeaderboardScore, sendGlobalLeaderboardScoreCompleted);
    }

    void getPlayerLeaderboardPositionCompleted(bool success, PlayerRecord playerRecord)
    {
        if (!success)
        {
            StartCoroutine(getPlayerLeaderboardPosition(1.0f));
            return;
        }

        // This position is read before any score is sent, so it is the starting point of the swap
        // animation.
        _initialPlayerLeaderboardPosition = playerRecord == null ? -1 : playerRecord.Position;
        StartCoroutine(sendGlobalLeaderboardScore());
    }

    IEnumerator getPlayerLeaderboardPosition(float delay = 0)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getPlayerScore(_localLeaderboardId, getPlayerLeaderboardPositionCompleted);
    }

    void getPlayerLeaderboardIdCompleted(bool success, int leaderboardId)
    {
        if (!success)
        {
            StartCoroutine(getPlayerLeaderboardId(1.0f));
            return;
        }

        // A negative id means the player has no local board yet; JoinTournament reports back to
        // this same callback, so the new id goes through these checks again.
        if (leaderboardId < 0)
        {
            // Player has yet to join this tournament
            LeaderboardController.Instance.JoinTournament(_liveEvent.tournamentId, _liveEvent.leagueId, getPlayerLeaderboardIdCompleted);
            return;
        }

        // Every later request in the chain uses this id.
        _localLeaderboardId = leaderboardId;
        StartCoroutine(getPlayerLeaderboardPosition());
    }

    IEnumerator getPlayerLeaderboardId(float delay = 0)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.GetLeaderboardId(_liveEvent.tournamentId, getPlayerLeaderboardIdCompleted);
    }

    public void sendScore()
    {
        leaderboardHandler.gameObject.SetActive(true);
        // Clearing the flag here keeps a result from an earlier call from starting the animation
        // before the new players load.
        _sendScoreCompleted = false;
        leaderboardHandler.SetThrobberActive(true);
        StartCoroutine(getPlayerLeaderboardId());
    }
}
