/*
 * Runs a two-tab leaderboard screen. The local tab uses a spawned LocalLeaderboardHandler; the
 * global tab shows up to 50 rows plus a pinned row for the playing user. Showing a tab for the
 * first time with a positive id starts a coroutine that waits, asks LeaderboardController for
 * scores and retries every 0.5 s on failure. Global data goes from the top-scores reply to the
 * user's own-score request and only then to row building. Local data goes through
 * GenerateLeaderboardPlayerList into local.Init. Per-tab downloaded flags drive the throbber in
 * Update, and the ids must be set before a tab is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardHandler : MonoBehaviour
{
    //  Leaderboard headers//
    [Header("Leaderboards headers")]
    public LeaderboardHeaderHandler LocalHeader;

    public LeaderboardHeaderHandler GlobalHeader;
    /// <summary>
    /// Header background colour for the shown tab; deactive is used for the hidden one.
    /// </summary>
    public Color active;
    public Color deactive;

    // Leaderboards
    [Header("Leaderboards")]
    public GameObject LocalLeaderboardPrefab;

    public GameObject LocalLeaderboardParent;
    [HideInInspector] public LocalLeaderboardHandler local;
    /// <summary>
    /// Root of the global view, toggled opposite to local whenever the tabs switch.
    /// </summary>
    public GameObject Global;

    /// <summary>
    /// Panel holding the global rows; GlobalPlayingPlayer is a row kept in it across rebuilds and
    /// filled with the user's own record.
    /// </summary>
    public GameObject GlobalPlayerPanel;
    public LeaderboardPlayerHandler GlobalPlayingPlayer;

    // PREFABS
    [Header("PREFABS")]
    public GameObject PlayerPrefab;

    public GameObject Throbber;
    /// <summary>
    /// Which tab is showing; it starts false, so Start's SetLeaderboards(true) makes local the
    /// first view.
    /// </summary>
    private bool _isLocal;
    private bool _throbberActive;

    /// <summary>
    /// Set when a request for that tab starts, so showing the tab again reuses its rows;
    /// ResfreshLeaderboard clears it to force a new request.
    /// </summary>
    private bool _localLeaderboardInitialized;
    private int _localLeaderboardId;
    /// <summary>
    /// False from a request's start until its rows are built; Start sets both true so the throbber
    /// stays hidden until a request begins.
    /// </summary>
    private bool _localLeaderboardDownloaded;

    private bool _globalLeaderboardInitialized;
    private int _globalLeaderboardId;
    private bool _globalLeaderboardDownloaded;

    /// <summary>
    /// Sorted and capped at 50 when the global rows are built.
    /// </summary>
    private List<LeaderboardPlayer> _globalScores;

    public ScrollRectExtended GlobalScrollRectExtended;
    /// <summary>
    /// Replaced in Awake by the component on the spawned local prefab, so an inspector value does
    /// not survive.
    /// </summary>
    public ScrollRectExtended LocalScrollRectExtended;

    private int _tournamentId;
    private bool _disableByTile;

    public delegate void ProcessPlayersDelegate(List<LeaderboardPlayer> recordList);

    /// <summary>
    /// One-shot callback stored by RequestLocalPlayers(delegate) and cleared after its first use in
    /// processPlayers.
    /// </summary>
    private ProcessPlayersDelegate _processPlayersDelegate;

    private void Awake()
    {
        // Done in Awake so local exists before this object's Start shows the local tab.
        var newLocal = Instantiate(LocalLeaderboardPrefab, LocalLeaderboardParent.transform);
        local = newLocal.GetComponent<LocalLeaderboardHandler>();
        LocalScrollRectExtended = newLocal.GetComponent<ScrollRectExtended>();
    }

    // Use this for initialization
    private void Start()
    {
        _localLeaderboardDownloaded = true;
        _globalLeaderboardDownloaded = true;
        SetLeaderboards(true);
    }

    private void Update()
    {
        if (Throbber)
        {
            // Shown while the visible tab's download is pending, or at any time while
            // SetThrobberActive(true) has forced it, whichever tab is shown.
            if ((_isLocal && !_localLeaderboardDownloaded) || (!_isLocal && !_globalLeaderboardDownloaded) ||
                _throbberActive)
            {
                Throbber.SetActive(true);
            }
            else
            {
                Throbber.SetActive(false);
            }
        }
    }

    public void ChangeHeaderToLocal(bool isLocal)
    {
        // Acts only on a real switch; asking for the tab already shown sends no event and requests
        // nothing.
        if (_isLocal == false && isLocal != false)
        {
            SetLeaderboards(isLocal);
            SWRVE.SendEvent("menu.enterLeaderboardsLocal");
            CrashlyticsHelper.Log("Use navigates to local leaderboard view");
        }
        else if (_isLocal && !isLocal)
        {
            SetLeaderboards(isLocal);
            SWRVE.SendEvent("menu.enterLeaderboardsGlobal");
            CrashlyticsHelper.Log("Use navigates to global leaderboard view");
        }
    }

    private void SetLeaderboards(bool isLocal)
    {
        _isLocal = isLocal;
        if (isLocal)
        {
            SetLocal();
        }
        else
        {
            SetGlobal();
        }
    }

    public void SetTournamentId(int tournamentId)
    {
        _tournamentId = tournamentId;
    }

    public void SetLocalLeaderboardId(int leaderboardId)
    {
        _localLeaderboardId = leaderboardId;
    }

    public void SetGlobalLeaderboardId(int leaderboardId)
    {
        _globalLeaderboardId = leaderboardId;
    }

    public void SetThrobberActive(bool active)
    {
        _throbberActive = active;
    }

    /// <summary>
    /// Clears only the current tab's initialized flag and re-shows it, which starts a new request
    /// if its id is positive; the other tab keeps its rows.
    /// </summary>
    public void ResfreshLeaderboard()
    {
        if (_isLocal)
        {
            _localLeaderboardInitialized = false;
        }
        else
        {
            _globalLeaderboardInitialized = false;
        }
        SetLeaderboards(_isLocal);
    }

    private void SetLocal()
    {
        if (LocalHeader)
        {
            LocalHeader.SetActive(true, active);
        }

        if (GlobalHeader)
        {
            GlobalHeader.SetActive(false, deactive);
        }

        // Headers are already recoloured; while SetDisableByTile is on, the panels and their data
        // are left untouched.
        if (_disableByTile)
        {
            return;
        }

        if (local)
        {
            local.gameObject.SetActive(true);
        }

        if (Global)
        {
            Global.SetActive(false);
        }

        // A zero or negative id makes no request and leaves the flag false, so switching back
        // after SetLocalLeaderboardId can still load.
        if (!_localLeaderboardInitialized && _localLeaderboardId > 0)
        {
            _localLeaderboardInitialized = true;
            StartCoroutine(RequestLocalPlayers());
        }
    }

    private void SetGlobal()
    {
        if (LocalHeader)
        {
            LocalHeader.SetActive(false, deactive);
        }

        if (GlobalHeader)
        {
            GlobalHeader.SetActive(true, active);
        }


        if (_disableByTile)
        {
            return;
        }

        if (local)
        {
            local.gameObject.SetActive(false);
        }

        if (Global)
        {
            Global.SetActive(true);
        }

        // Same rule as the local tab: the request happens once per showing unless refreshed, and
        // only for a positive id.
        if (!_globalLeaderboardInitialized && _globalLeaderboardId > 0)
        {
            _globalLeaderboardInitialized = true;
            StartCoroutine(RequestTopGlobalScores());
        }
    }

    /// <summary>
    ///     Create all 50 players of the global leaderboard
    /// </summary>
    private void CreateGlobalLeaderboard()
    {
        // Rows are ordered by displayed rank, which is the server position + 1.
        _globalScores.Sort(delegate(LeaderboardPlayer a, LeaderboardPlayer b)
        {
            return (a.localPosition).CompareTo(b.localPosition);
        });
        int count = _globalScores.Count <= 50 ? _globalScores.Count : 50;
        // Removes the previous rows; children without a LeaderboardPlayerHandler and the pinned
        // GlobalPlayingPlayer row stay.
        foreach (Transform child in GlobalPlayerPanel.transform)
        {
            var rowHandler = child.GetComponent<LeaderboardPlayerHandler>();
            if (rowHandler != null && rowHandler != GlobalPlayingPlayer)
            {
                Destroy(child.gameObject);
            }
        }
        for (int i = 0; i < count; i++)
        {
            CreatePlayer(_globalScores[i], GlobalPlayerPanel.transform);
        }
    }

    /// <summary>
    ///     Called by RequestPlayerGlobalPosition when it get data from server
    /// </summary>
    /// <param name="success"></param>
    /// <param name="playerRecord"></param>
    private void RequestPlayerGlobalPositionCompleted(bool success, PlayerRecord playerRecord)
    {
        // On failure it retries after 0.5 s of real time, again on each further failure, and the
        // list is not built meanwhile.
        if (!success)
        {
            StartCoroutine(RequestPlayerGlobalPosition(0.5f));
            return;
        }
        // A null record leaves the pinned row as it was; the list is still built.
        if (playerRecord != null)
        {
            var leaderboardPlayer = bridgeToPlayer(playerRecord);
            GlobalPlayingPlayer.SetPlayer(leaderboardPlayer);
            GlobalPlayingPlayer.gameObject.SetActive(true);
        }
        CreateGlobalLeaderboard();
        // The global throbber clears only here, after both the top-scores and own-score replies.
        _globalLeaderboardDownloaded = true;
    }

    /// <summary>
    ///     Ask to the server the current player score
    ///     Because of the user who lurche
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    private IEnumerator RequestPlayerGlobalPosition(float delay = 0f)
    {
        // A realtime wait, so the delay still elapses when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getPlayerScore(_globalLeaderboardId, RequestPlayerGlobalPositionCompleted);
    }

    /// <summary>
    /// Compares each record's position with the layout saved for this leaderboard id and saves the
    /// new layout. A higher position number than saved gets Decrease and a lower one gets Increase;
    /// e.g. saved 4 and now 2 gives Increase. Equal or unknown accounts get None.
    /// </summary>
    private List<LeaderboardPlayer> GenerateLeaderboardPlayerList(int leaderboardId, List<PlayerRecord> recordList)
    {
        GameData.LeaderboardLayout loadedLayout = GameData.Instance.loadLeaderboardLayout(leaderboardId);
        GameData.LeaderboardLayout newLayout = new GameData.LeaderboardLayout();
        List<LeaderboardPlayer> leaderboardPlayerList = new List<LeaderboardPlayer>();
        int i;
        for (i = 0; i < recordList.Count; i++)
        {
            var leaderboardPlayer = bridgeToPlayer(recordList[i]);
            leaderboardPlayer.status = LeaderboardStatus.None;
            uint accountId = recordList[i].AccountId;
            if (loadedLayout.playersPositions != null && loadedLayout.playersPositions.ContainsKey(accountId))
            {
                if (recordList[i].Position > loadedLayout.playersPositions[accountId])
                {
                    leaderboardPlayer.status = LeaderboardStatus.Decrease;
                }
                else if (recordList[i].Position < loadedLayout.playersPositions[accountId])
                {
                    leaderboardPlayer.status = LeaderboardStatus.Increase;
                }
            }
            newLayout.playersPositions.Add(recordList[i].AccountId, recordList[i].Position);
            newLayout.playersStatus.Add(accountId, leaderboardPlayer.status);
            leaderboardPlayerList.Add(leaderboardPlayer);
        }
        // The flag turns true as soon as any account is new or has moved. Saved statuses are
        // reapplied below only when it stays false, so the arrows from the last change persist
        // through an unchanged refresh instead of dropping to None.
        bool mustGetLoadedStatus = false;
        if (loadedLayout.playersPositions != null)
        {
            for (i = 0; i < recordList.Count; i++)
            {
                if (!loadedLayout.playersPositions.ContainsKey(recordList[i].AccountId) ||
                    loadedLayout.playersPositions[recordList[i].AccountId] != recordList[i].Position)
                {
                    mustGetLoadedStatus = true;
                    break;
                }
            }
        }
        if (mustGetLoadedStatus == false && loadedLayout.playersStatus != null)
        {
            for (i = 0; i < leaderboardPlayerList.Count; i++)
            {
                // Read, change and store back, so the change lands in the list even if
                // LeaderboardPlayer is a value type.
                LeaderboardPlayer cachedPlayer = leaderboardPlayerList[i];
                cachedPlayer.status = loadedLayout.playersStatus[recordList[i].AccountId];
                newLayout.playersStatus[recordList[i].AccountId] = cachedPlayer.status;
                leaderboardPlayerList[i] = cachedPlayer;
            }
        }
        GameData.Instance.saveLeaderboardLayout(leaderboardId, newLayout);
        return leaderboardPlayerList;
    }

    /// <summary>
    ///     Called by RequestTopGlobalScores when it get data from server
    /// </summary>
    /// <param name="success"></param>
    /// <param name="recordList"></param>
    private void RequestTopGlobalScoresCompleted(bool success, List<PlayerRecord> recordList)
    {
        if (!success)
        {
            StartCoroutine(RequestTopGlobalScores(0.5f));
            return;
        }
        // The own-position request is chained here, so the global rows wait for both answers.
        _globalScores = GenerateLeaderboardPlayerList(_globalLeaderboardId, recordList);
        StartCoroutine(RequestPlayerGlobalPosition());
    }

    private static LeaderboardPlayer bridgeToPlayer(PlayerRecord playerRecord)
    {
        // Position + 1 turns a zero-based server position into a one-based rank. Score counts tens
        // of milliseconds, so Score 6543 becomes 65430 ms, shown as 01:05.43.
        return new LeaderboardPlayer()
        {
            name = playerRecord.Name,
            localPosition = playerRecord.Position + 1,
            time = TimeSpan.FromMilliseconds(playerRecord.Score * 10),
            isLocalPlayer = playerRecord.IsPlayer
        };
    }

    /// <summary>
    ///     Ask to the server the top 50 scores
    ///     Because of the user who lurche
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    private IEnumerator RequestTopGlobalScores(float delay = 0f)
    {
        // Cleared before the delay, so the throbber also covers the wait and every retry.
        _globalLeaderboardDownloaded = false;
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getScores(_globalLeaderboardId, 0, 50, RequestTopGlobalScoresCompleted);
    }

    /// <summary>
    ///     Called by RequestLocalPlayers when it get data from server
    /// </summary>
    /// <param name="success"></param>
    /// <param name="recordList"></param>
    private void RequestLocalPlayersCompleted(bool success, List<PlayerRecord> recordList)
    {
        // Unity's overloaded == makes a destroyed handler compare equal to null, so a reply
        // arriving after destruction is dropped.
        if (this == null)
        {
            return;
        }

        if (!success)
        {
            StartCoroutine(RequestLocalPlayers(0.5f));
            return;
        }
        processPlayers(recordList);
    }

    private IEnumerator RequestLocalPlayers(float delay = 0f)
    {
        _localLeaderboardDownloaded = false;
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getScores(_localLeaderboardId, 0, 50, RequestLocalPlayersCompleted);
    }

    /// <summary>
    /// Uses the same request path as tab switching, plus a callback that receives the processed
    /// list once.
    /// </summary>
    public void RequestLocalPlayers(ProcessPlayersDelegate processPlayersDelegate)
    {
        _processPlayersDelegate = processPlayersDelegate;
        StartCoroutine(RequestLocalPlayers());
    }

    /// <summary>
    /// Feeds records straight into processing with no server call; the layout comparison and save
    /// still run, and any pending callback fires.
    /// </summary>
    public void OverridePlayers(List<PlayerRecord> recordList)
    {
        processPlayers(recordList);
    }

    private void processPlayers(List<PlayerRecord> recordList)
    {
        var playerList = GenerateLeaderboardPlayerList(_localLeaderboardId, recordList);
        // The callback runs before local.Init, which removes the entries it places into reward
        // groups from this same list.
        if (_processPlayersDelegate != null)
        {
            _processPlayersDelegate.Invoke(playerList);
            _processPlayersDelegate = null;
        }
        local.Init(playerList, GetLocalAwards());
        _localLeaderboardDownloaded = true;
    }

    /// <summary>
    /// Uses the id SetTournamentId last stored, or 0 if it was never called.
    /// </summary>
    private List<TournamentReward> GetLocalAwards()
    {
        return LeaderboardController.Instance.getTournamentRewards(_tournamentId);
    }

    /// <summary>
    ///     Create a player in a leaderboard
    /// </summary>
    private void CreatePlayer(LeaderboardPlayer leaderboardPlayer, Transform parent)
    {
        GameObject newPlayer = Instantiate(PlayerPrefab, parent, false);
        LeaderboardPlayerHandler leaderboardPlayerHandler = newPlayer.GetComponent<LeaderboardPlayerHandler>();
        leaderboardPlayerHandler.SetPlayer(leaderboardPlayer);
    }

    public void ClearLocalResultsContent()
    {
        // Removes objects with a TrophyGroup component among the active children of contentPanel.
        TrophyGroup[] groups = local.contentPanel.GetComponentsInChildren<TrophyGroup>();
        foreach (TrophyGroup tg in groups)
        {
            DestroyObject(tg.gameObject);
        }
    }

    public void SetDisableByTile(bool isDisable)
    {
        _disableByTile = isDisable;
    }

    /// <summary>
    /// Positions are one-based ranks, as LeaderboardsResultPopup passes them.
    /// </summary>
    public void AnimatePlayerAdvancement(int startPosition, int endPosition)
    {
        local.AnimatePlayerAdvancement(startPosition, endPosition);
    }
}
