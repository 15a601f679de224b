/*
 * Keeps a persistent singleton that turns the server's tournament list into live events for the UI
 * and drives their lifecycle. Start asks LeaderboardController for tournaments.
 * getTournamentsCompleted then works out which tournament group is running and rebuilds _events
 * through addLiveEvent, which reads each event's settings from SWRVE resource attributes. After
 * that, processLiveEvents resets saved progress once the played event's end has passed and
 * reschedules local notifications. _nextRequestTournamentsTimestamp ties the cycle together: it is
 * 0 while a request is pending, and otherwise holds the time at which Update fires the next
 * request, one unit after the soonest active event ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Swim.Social;

public class LiveEventsController : MonoBehaviour
{
    #region Members
    /// <summary>
    /// Events built from the last tournament response; clearLiveEvents replaces the list with a new
    /// one before each rebuild.
    /// </summary>
    private List<LiveEvent> _events;
    /// <summary>
    /// Event that playLiveEvent was asked to start while offline; retryCheckConnectionRoutine
    /// replays it when the connection popup invokes the retry callback.
    /// </summary>
    private LiveEvent _retryConnectionLiveEvent;
    /// <summary>
    /// 0 while a tournament request is pending, since requestTournaments zeroes it; otherwise the
    /// timestamp at which Update starts the next request. isRequestTournamentsCompleted reads it.
    /// </summary>
    private long _nextRequestTournamentsTimestamp;
    private bool _debugDisableWeaponRequirements; // Used by console
    private static LiveEventsController _instance;
    /// <summary>
    /// Console filter: -1 uses the computed running group, 0 marks every tournament as running, and
    /// a positive value marks only that group as running.
    /// </summary>
    private int _debugEventTypeToShow = -1;
    #endregion

    #region Properties
    /// <summary>
    /// Returns the instance set in Awake, falling back to a scene search when none is set yet;
    /// FindObjectOfType gives null when no controller exists.
    /// </summary>
    public static LiveEventsController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LiveEventsController>();
            }

            return _instance;
        }
    }

    #endregion

    #region MonoBehaviour implementation
    private void Awake()
    {
        // Keeps the first controller across scene loads. A later duplicate runs processLiveEvents
        // on the kept instance, so the end-of-event reset and notifications are rechecked, and
        // then destroys itself before reaching the registrations, so only the kept instance
        // registers the console commands.
        if (!_instance)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            _instance.processLiveEvents();
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);

        // Makes _events non-null before the first response arrives, since getEvents and the other
        // queries iterate it.
        clearLiveEvents();

        ConsoleCommandManager.RegisterConsoleCommand("eventtype", eventTypeCmd, "will show only events of a given type");
        ConsoleCommandManager.RegisterConsoleCommand("eventWepReq", eventWepReqCmd, "disable/enable weapon requirements for events");
    }

    void Start()
    {
        //Called right after Awake.
        //Requesting tournaments in Awake is dangerous as some scripts may not been 
        //initialized yet (initialization occurs in Awake too and order is randomized) 
        requestTournaments();
    }
    #endregion

    #region Tournament requests handling
    /// <summary>
    /// Fires the scheduled refresh; a zero timestamp means a request is already in flight, so
    /// nothing repeats while waiting for it.
    /// </summary>
    void Update()
    {
        //request tournaments once we reach limit
        if (_nextRequestTournamentsTimestamp > 0 && Utils.getSystemTimestamp() >= _nextRequestTournamentsTimestamp)
        {
            requestTournaments();
        }
    }

    /// <summary>
    /// Callback for LeaderboardController.GetTournaments. A failure retries after half a second of
    /// real time; a success rebuilds all live events and schedules the next refresh.
    /// </summary>
    private void getTournamentsCompleted(bool success, List<TournamentData> td)
    {
        if (!success)
        {
            //Retry if something went wrong
            requestTournaments(0.5f);
            return;
        }

        //To save resources, we create a tournament for every group of tournaments,
        //but there will be at most one tournament running per group,
        //The offset between each tournament is equally spaced, based on number of groups:
        //t1 t2 t3 t4 t5 t6 t1 t2 t3 t4 t5 t6 t1 t2 t3 t4 t5 t6 ...
        //The UI will display a tournament for each event,
        //even the ones not running currently.

        //First we create a list of event indices (there is one tournament per event group)
        Dictionary<int, int> eventIndices = new Dictionary<int, int>();
        int i;
        // Maps each group to the index of its last tournament in td, so a group repeated in the
        // list keeps only its later entry.
        for (i = 0; i < td.Count; i++)
        {
            eventIndices[(int)td[i].Group] = i;
        }
        
        //Then we assume the first event in the list is the first one running
        //to calculate what is the event running and how long until it starts (or ends)
        long offset = 0;
        int currentEventRunning = -1;
        long currentEventRunningRemainingTime = 0;
        long currentTimestamp = Utils.getSystemTimestamp();
        // Walks the groups with a growing offset, treating them as a cycle of N slots, each
        // Duration long, starting at StartTime. Example with 3 groups, Duration 100, StartTime 0,
        // now 250: the first group gives start 250+100-250%300=100, window [0,100), no; offset 100
        // gives start 200, window [100,200), no; offset 200 gives start 300, window [200,300),
        // which holds 250, so that group runs. If no window matches, currentEventRunning stays -1.
        foreach (var group in eventIndices.Keys)
        {
            int eventIndex = eventIndices[group];
            long eventStartTimestamp = currentTimestamp + td[eventIndex].Duration - (currentTimestamp - (td[eventIndex].StartTime + offset)) % (td[eventIndex].Duration * eventIndices.Count);
            long eventStartTimestampPrev = eventStartTimestamp - td[eventIndex].Duration;
            if (currentTimestamp >= eventStartTimestampPrev && currentTimestamp < eventStartTimestamp)
            {
                currentEventRunning = group;
                // Holds the running tournament's full Duration, which pushes the standby windows
                // below later by that amount.
                currentEventRunningRemainingTime = td[eventIndex].Duration;
                break;
            }
            offset += (long)td[eventIndex].Duration;
        }

        //Finally we create all the events to display in the UI
        clearLiveEvents();
        for (i = 0; i < td.Count; i++)
        {
            // && binds tighter than ||, so this reads: default mode and this is the running group,
            // or a positive debug filter equal to this group, or a debug value of 0, which takes
            // every tournament.
            if (_debugEventTypeToShow < 0 && td[i].Group == currentEventRunning || (0 < _debugEventTypeToShow && td[i].Group == _debugEventTypeToShow || 0 == _debugEventTypeToShow))
            {
                //Event is running, show properly its start/end time
                long eventEndTimestamp = currentTimestamp + td[i].Duration - (currentTimestamp - td[i].StartTime) % td[i].Duration;
                // Window aligned to this tournament's own period: Duration 100, StartTime 0, now
                // 250 gives end 250+100-50=300 and start 200.
                long eventStartTimestamp = eventEndTimestamp - td[i].Duration;
                addLiveEvent(eventStartTimestamp, eventEndTimestamp, td[i].TournamentId, td[i].FirstAvailableLeagueId);
            }
            else
            {
                //Event in standby, symmetrical calculation for the start/end timestamp
                //It should display as the current time == its start time, and its end time == its start time + its period
                long eventStartTimestamp = currentTimestamp + td[i].Duration - (currentTimestamp - td[i].StartTime) % td[i].Duration + currentEventRunningRemainingTime;
                // The same boundary is pushed later by currentEventRunningRemainingTime and passed
                // as [boundary+R-Duration, boundary+R). With Duration 100, StartTime 0, now 250
                // and R 100 this gives 400, so the window is [300,400) and getEvents(true) leaves
                // the event out until 300. With R 0, when no group was found running, the window
                // is [200,300) and the event counts as active.
                long eventEndTimestamp = eventStartTimestamp - td[i].Duration;
                addLiveEvent(eventEndTimestamp, eventStartTimestamp, td[i].TournamentId, td[i].FirstAvailableLeagueId);
            }
        }

        // Runs after the rebuild so that notification scheduling uses the new events' end times.
        processLiveEvents();

        //Schedule the next tournaments request for right after the current event ends,
        //waiting a little more to make sure the callback will have valid data.
        _nextRequestTournamentsTimestamp = Utils.getSystemTimestamp() + (long)getRemainingTimeOfCurrentEvent() + 1;
    }

    /// <summary>
    /// Waits in unscaled time, so a zero timeScale doesn't stall the request. If SocialSDK.Instance
    /// is null no request is made and the timestamp stays 0, so Update won't schedule another one;
    /// only a new requestTournaments call tries again.
    /// </summary>
    IEnumerator requestTournamentsCoroutine(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        if (SocialSDK.Instance != null)
        {
            LeaderboardController.Instance.GetTournaments(getTournamentsCompleted);
        }
    }

    public void requestTournaments(float delay = 0f)
    {
        // Zeroing first stops Update from issuing duplicate requests during the delay and while
        // awaiting the callback.
        _nextRequestTournamentsTimestamp = 0;
        StartCoroutine(requestTournamentsCoroutine(delay));
    }

    /// <summary>
    /// True once a response has been handled and the next refresh scheduled; a failed response
    /// keeps it false through the retry.
    /// </summary>
    public bool isRequestTournamentsCompleted()
    {
        return _nextRequestTournamentsTimestamp != 0;
    }
    #endregion

    #region Logic
    /// <summary>
    /// Runs the end-of-event reset first, then notification scheduling.
    /// </summary>
    private void processLiveEvents()
    {
        checkHordeLevelProgression();
        sheduleLocalNotification();
    }

    private void checkHordeLevelProgression()
    {
        // playLiveEvent sets the saved end timestamp, so this only acts after the player has
        // entered an event and that event's window has closed. Resetting it to 0 first keeps the
        // reset from running again.
        long liveEventEndTimestamp = GameData.Instance.getLiveEventEndTimestamp();

        //if we reached the tournaments end date, set all events to be completed status,
        //reward the player if needed, reset events state and play timestamps
        if ((liveEventEndTimestamp > 0) && (Utils.getSystemTimestamp() >= liveEventEndTimestamp))
        {
            GameData.Instance.setLiveEventEndTimestamp(0);

            //set the tournament results only if the player had played some event
            if (GameData.Instance.getLastLiveEventTournamentsResults().Count > 0)
            {
                GameData.Instance.setLastTournamentEndTimestamp(liveEventEndTimestamp);
            }

            clearHordeProgress();
        }
    }

    /// <summary>
    /// Wipes per-cycle event state, increases the offer counter by one, and then persists
    /// everything in a single save.
    /// </summary>
    public void clearHordeProgress()
    {
        GameData.Instance.SetLiveEventsOfferCounter(GameData.Instance.GetLiveEventsOfferCounter() + 1);
        GameData.Instance.resetLiveEventPlayedCount();
        GameData.Instance.clearLiveEventsProgress();
        GameData.Instance.clearLiveEventBestTimes();
        GameData.Instance.clearLeaderboardsLayouts();
        GameData.Instance.savePlayerData();
    }

    public void sheduleLocalNotification()
    {
        if (!GameData.Instance.allowedNotifications)
        {
            return;
        }

        // nextEventTime is the absolute end of the soonest active event, or -1 when none is
        // active, in which case nothing is scheduled.
        long notificationTimestamp = GameData.Instance.getLiveEventNotificationTimestamp();
        long nextEventTime = getUpcomingTimeOfNextEvent();

        //check if we need to reschedule the local notication,
        //we do it when we have a specific timestamp and the next event doesn't match
        //or if the notification timestamp has passed
        if (nextEventTime > 0)
        {
            // Reschedules when the stored time is in the past or differs from the computed one;
            // repeat calls with the same result leave the pending notification alone.
            if ((Utils.getSystemTimestamp() >= notificationTimestamp) || (nextEventTime != notificationTimestamp))
            {
                notificationTimestamp = nextEventTime;
                GameData.Instance.setLiveEventNotificationTimestamp(notificationTimestamp);

                PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS, TimeSpan.FromSeconds(notificationTimestamp - Utils.getSystemTimestamp()),
                    "Space Pioneer", Localizer.text("LIVE_EVENTS_NOTIFICATION"));

                //schedule new notification for the end of the current event
                long endEventTime = getRemainingTimeOfCurrentEvent() - 3600/*1h*/;
                // endEventTime is a delay that ends one hour before the soonest active event ends:
                // 5400 remaining gives 1800, and anything at or under 3600 skips the reminder. The
                // reminder is only sent while a horde event is playable at the player's level.
                bool isKillSureThingAvailable = isPlayingHordeEventPossible();
                if (endEventTime > 0 && isKillSureThingAvailable)
                {
                    PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS_END, TimeSpan.FromSeconds(endEventTime),
                        "Space Pioneer", Localizer.text("MESSAGE_HORDE_END"));
                }
            }
        }
    }

    /// <summary>
    /// Looks up arrayIndex in a definition such as "[1,10]=1.0;[11,20]=1.5" and returns the value
    /// of the first entry whose inclusive range holds it. With capArrayIndexToArraySize set, the
    /// last entry also covers indexes past its end, so level 25 gives 1.5. Indexes below every
    /// start, and malformed entries, fall through to defaultValue. An unparsable bound or value
    /// becomes 0, because TryParse writes 0 on failure.
    /// </summary>
    float getValueFromArrayDefinedByString(string arrayDefinition, int arrayIndex, float defaultValue = 1f, bool capArrayIndexToArraySize = false)
    {
        var arrayValues = arrayDefinition.Split(';');
        for (int i = 0; i < arrayValues.Length; i++)
        {
            var arrayValue = arrayValues[i].Trim();
            var arrayInfo = arrayValue.Split('=');
            if (arrayInfo.Length == 2)
            {
                var arrayIndexes = arrayInfo[0].Split(',');
                if (arrayIndexes.Length == 2)
                {
                    int arrayIndexStart = 0;
                    int.TryParse(arrayIndexes[0].Trim('[').Trim(), out arrayIndexStart);
                    int arrayIndexEnd = 0;
                    int.TryParse(arrayIndexes[1].Trim(']').Trim(), out arrayIndexEnd);
                    if (arrayIndex >= arrayIndexStart)
                    {
                        if (arrayIndex <= arrayIndexEnd || (i == arrayValues.Length - 1 && capArrayIndexToArraySize == true))
                        {
                            float value = 1;
                            float.TryParse(arrayInfo[1].Trim(), out value);
                            return value;
                        }
                    }
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Both multipliers come from level-range tables keyed by player level, defaulting to 1.0 for
    /// levels 1 to 9999; levels past the last range use that range's value.
    /// </summary>
    void initializeEventDifficultyFromSWRVE(LiveEvent liveEvent)
    {
        string diffultyDamThresholds = SWRVE.GetResourceAttribute(liveEvent.resourceName, "DifficultyDamageMultiplier", "[1,9999]=1.0");
        liveEvent.difficultyDamageMultiplier = getValueFromArrayDefinedByString(diffultyDamThresholds, GameData.Instance.getPlayerLevel(), 1, true);
        string diffultyHealthThresholds = SWRVE.GetResourceAttribute(liveEvent.resourceName, "DifficultyHealthMultiplier", "[1,9999]=1.0");
        liveEvent.difficultyHealthMultiplier = getValueFromArrayDefinedByString(diffultyHealthThresholds, GameData.Instance.getPlayerLevel(), 1, true);
        liveEvent.xpMultiplierForEnemies = SWRVE.GetResourceAttribute(liveEvent.resourceName, "XpMultiplierForEnemies", 1f);
    }

    /// <summary>
    /// Reads a comma-separated list such as "100 gems, 500 coins, other". An entry starting with an
    /// integer becomes a currency reward: gems when it contains GEMS in any case, coins otherwise.
    /// Any other entry is passed whole to the string constructor. An empty attribute still yields
    /// one entry, built from the empty string.
    /// </summary>
    void initializeEventRewardsFromSWRVE(LiveEvent liveEvent)
    {
        string rewardsDefinitionString = SWRVE.GetResourceAttribute(liveEvent.resourceName, "EventRewards", string.Empty);
        string[] rewards = rewardsDefinitionString.Split(',');

        for (int i = 0; i < rewards.Length; i++)
        {
            rewards[i] = rewards[i].Trim();
            int amount;
            if (int.TryParse(rewards[i].Split(' ')[0], out amount))
            {
                GameCurrency type = rewards[i].ToUpper().Contains("GEMS") ? GameCurrency.GEMS : GameCurrency.COINS;
                liveEvent.rewards.Add(new LiveEventReward(amount, type));
            }
            else
            {
                liveEvent.rewards.Add(new LiveEventReward(rewards[i]));
            }
        }
    }

    /// <summary>
    /// Rank points per reward; the horde info panel and tile index this list in step with rewards.
    /// </summary>
    void initializeRankPointsRewardsFromSWRVE(LiveEvent liveEvent)
    {
        string rankPointsRewardsDef = SWRVE.GetResourceAttribute(liveEvent.resourceName, "RankPointsRewards", string.Empty);
        liveEvent.rankPointsRewards = new List<int>(Utils.getArrayOfIntsFromString(rankPointsRewardsDef));
    }

    void initializeHordeEventFromSWRVE(LiveEvent liveEvent)
    {
        liveEvent.hordeSWRVEConfig = SWRVE.GetResourceAttribute(liveEvent.resourceName, "HordeConfig", string.Empty);
    }

    void initializeBossFightEventFromSWRVE(LiveEvent liveEvent)
    {
        //nothing yet
    }

    /// <summary>
    /// Parses "name level". For example, "laser 20" gives LASER at level 20, and the name is
    /// resolved through the matching skill, whose AssociatedSpecsId gives the weapon id.
    /// </summary>
    void initializeWeaponRequirementFromSWRVE(LiveEvent liveEvent)
    {
        //format: "laser 20"

        string weaponReq = SWRVE.GetResourceAttribute(liveEvent.resourceName, "WeaponRequirement", string.Empty);
        var weaponSplit = weaponReq.Split(' ');
        // Split returns at least one element, so an empty attribute reaches the name check as an
        // empty name.
        if (weaponSplit.Length >= 1)
        {
            int weaponLevel = 1;
            if (weaponSplit.Length >= 2)
            {
                // A missing level keeps 1. An unparsable one becomes 0, because TryParse writes 0
                // on failure, and isWeaponRequirementsMet treats 0 as no requirement.
                int.TryParse(weaponSplit[1].Trim(), out weaponLevel);
            }

            string weaponName = weaponSplit[0].Trim().ToUpper();
            if (weaponName != string.Empty && GameData.Instance.getSkills().SkillsDictionary.ContainsKey(weaponName))
            {
                string weaponStrId = GameData.Instance.getSkills().SkillsDictionary[weaponName].AssociatedSpecsId;
                liveEvent.requiredWeaponId = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(weaponStrId);
                liveEvent.requiredWeaponName = weaponName;
                liveEvent.requiredWeaponLevel = weaponLevel;
            }
            else
            {
                // Empty names and names matching no skill key clear the requirement.
                liveEvent.requiredWeaponName = string.Empty;
                liveEvent.requiredWeaponId = WeaponIds.WEAPON_PLAYER_DEFAULT;
                liveEvent.requiredWeaponLevel = 0;
            }
        }
    }

    /// <summary>
    /// Builds one LiveEvent from the tournament-level attributes and the event resource they name,
    /// then appends it. Events that have already ended, and tournaments with no LiveEventConfig
    /// resource, are skipped, so _events can hold fewer entries than td.
    /// </summary>
    private void addLiveEvent(long startTime, long endTime, int tournamentId, int leagueId)
    {
        string eventResourceName = getTournamentSWRVEAttribute(tournamentId, "LiveEventConfig");
        long currentTime = Utils.getSystemTimestamp();

        //Checks if event can not be shown because it has ended
        //Or if there's no event id to get definitions
        if (currentTime >= endTime || eventResourceName == string.Empty)
        {
            return;
        }

        LiveEvent liveEvent = new LiveEvent();
        liveEvent.resourceName = eventResourceName;
        liveEvent.tournamentId = tournamentId;
        // An unparsable id leaves 0.
        int.TryParse(getTournamentSWRVEAttribute(tournamentId, "GlobalLeaderboardId"), out liveEvent.globalLeaderboardId);
        liveEvent.leagueId = leagueId;
        liveEvent.endTimestamp = endTime;
        liveEvent.startTimestamp = startTime;
        //Retrieving info from SWRVE
        liveEvent.eventType = SWRVE.GetResourceAttribute(eventResourceName, "EventType", string.Empty).ToUpper();
        // The config level is 1-based and is stored 0-based, so EventLevel 3 becomes 2.
        liveEvent.eventLevel = SWRVE.GetResourceAttribute(eventResourceName, "EventLevel", 1) - 1;
        // The map path is built under the event type's folder, e.g. Config/LiveEvents/HORDE/
        // followed by MapConfig.
        liveEvent.mapConfig = "Config/LiveEvents/" + liveEvent.eventType + "/" + SWRVE.GetResourceAttribute(eventResourceName, "MapConfig", string.Empty);
        liveEvent.requiredPlayerLevel = SWRVE.GetResourceAttribute(eventResourceName, "RequiredPlayerLevel", 0);
        // Accepts "true" in any case; every other value means false.
        liveEvent.firstEntryForFree = SWRVE.GetResourceAttribute(eventResourceName, "FirstEntryForFree", "false").ToUpper() == "TRUE";
        liveEvent.setEntranceFeeFromString(SWRVE.GetResourceAttribute(eventResourceName, "EntranceFee", string.Empty));

        initializeEventDifficultyFromSWRVE(liveEvent);
        initializeEventRewardsFromSWRVE(liveEvent);
        initializeRankPointsRewardsFromSWRVE(liveEvent);
        initializeWeaponRequirementFromSWRVE(liveEvent);

        // Type-specific setup runs after the shared initializers; types other than HORDE and
        // BOSSFIGHT get none.
        if (liveEvent.eventType == "HORDE")
        {
            initializeHordeEventFromSWRVE(liveEvent);
        }
        else if (liveEvent.eventType == "BOSSFIGHT")
        {
            initializeBossFightEventFromSWRVE(liveEvent);
        }

        _events.Add(liveEvent);
    }

    private void clearLiveEvents()
    {
        _events = new List<LiveEvent>();
    }

    /// <summary>
    /// Parses "yyyy-MM-dd HH:mm" under current-culture rules and counts seconds since 1970 as if
    /// the time were UTC, so "1970-01-02 00:00" gives 86400. Returns -1 when the text doesn't
    /// match.
    /// </summary>
    private long dateTimeStringToTimestamp(string dateTimeString)
    {
        DateTime dateTime;
        if (DateTime.TryParseExact(dateTimeString, "yyyy-MM-dd HH:mm", null, System.Globalization.DateTimeStyles.None, out dateTime))
        {
            DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return Convert.ToInt64((dateTime - jan1st1970).TotalSeconds);
        }
        return -1;
    }

    /// <summary>
    /// With activeEventsOnly, keeps events whose window [start,end) contains now; otherwise it also
    /// keeps events that haven't started yet. Ended events are never returned. Returns a new list,
    /// so callers may modify it.
    /// </summary>
    public List<LiveEvent> getEvents(bool activeEventsOnly)
    {
        long currentTime = Utils.getSystemTimestamp();

        List<LiveEvent> eventsGetter = new List<LiveEvent>();

        for (int i = 0; i < _events.Count; i++)
        {
            if ((currentTime >= _events[i].startTimestamp) || !activeEventsOnly)
            {
                if (currentTime < _events[i].endTimestamp)
                {
                    eventsGetter.Add(_events[i]);
                }
            }
        }
        return eventsGetter;
    }

    /// <summary>
    /// Returns -1 when no event is active.
    /// </summary>
    public int getHighestActiveLiveEventLevel()
    {
        int level = -1;
        List<LiveEvent> events = getEvents(true);
        for (int i = 0; i < events.Count; i++)
        {
            if (events[i].eventLevel > level)
            {
                level = events[i].eventLevel;
            }
        }

        return level;
    }

    /// <summary>
    /// Checks every level from 0 up to the highest active one. With no active event the loop
    /// doesn't run and the result is true. The bound is re-evaluated on each pass.
    /// </summary>
    public bool wasAllLiveEventsFinished()
    {
        for (int i = 0; i <= getHighestActiveLiveEventLevel(); i++)
        {
            if (!GameData.Instance.isLiveEventFinished(i))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when an active HORDE event's RequiredPlayerLevel is met.
    /// </summary>
    public bool isPlayingHordeEventPossible()
    {
        List<LiveEvent> events = getEvents(true);
        for (int i = 0; i < events.Count; i++)
        {
            if (events[i].eventType == "HORDE" && GameData.Instance.getPlayerLevel() >= events[i].requiredPlayerLevel)
            {
                return true;
            }
        }
        return false; ;
    }

    public bool isLiveEventAvailable(string eventType)
    {
        List<LiveEvent> events = getEvents(true);
        for (int i = 0; i < events.Count; i++)
        {
            if (events[i].eventType == eventType)
            {
                return true;
            }
        }
        return false; ;
    }

    /// <summary>
    /// Returns the smallest time left among active events, e.g. 300 and 120 give 120. Returns -1
    /// when no event is active or _events is null.
    /// </summary>
    public long getRemainingTimeOfCurrentEvent()
    {
        long remainingTime = long.MaxValue;
        long currentTime = Utils.getSystemTimestamp();

        if (_events == null)
            return -1;

        for (int i = 0; i < _events.Count; i++)
        {
            if (currentTime >= _events[i].startTimestamp &&
                currentTime < _events[i].endTimestamp &&
                remainingTime >= (_events[i].endTimestamp - currentTime))
            {
                remainingTime = _events[i].endTimestamp - currentTime;
            }
        }

        if (remainingTime == long.MaxValue)
            return -1;
        else
            return remainingTime;
    }

    /// <summary>
    /// Absolute time at which the soonest active event ends, or -1 when no event is active; used as
    /// the notification time.
    /// </summary>
    public long getUpcomingTimeOfNextEvent()
    {
        long remainingTime = getRemainingTimeOfCurrentEvent();
        if (remainingTime < 0)
        {
            return -1;
        }

        return Utils.getSystemTimestamp() + remainingTime;
    }

    void retryCheckConnection()
    {
        StartCoroutine(retryCheckConnectionRoutine());
    }

    IEnumerator retryCheckConnectionRoutine()
    {
        // Short real-time delay before retrying. playLiveEvent checks the connection again, so a
        // player who is still offline sees the popup again.
        yield return new WaitForSecondsRealtime(0.1f);
        playLiveEvent(_retryConnectionLiveEvent);
    }

    /// <summary>
    /// Ignored during a scene transition. When offline, the event is kept for retry and the popup
    /// is shown; if no CheckInternetConnection exists or showPopup returns false, the event starts
    /// anyway. Starting records the play and stores the end time that checkHordeLevelProgression
    /// later compares against. It then hands the event to GameData by type, loads the Game scene
    /// and reports the start to SWRVE.
    /// </summary>
    public void playLiveEvent(LiveEvent liveEvent)
    {
        if (TransitionManager.Instance.isTransitioning())
        {
            return;
        }

        if (!InternetConnectionManager.Instance.isConnected())
        {
            _retryConnectionLiveEvent = liveEvent;
            CheckInternetConnection checkInternetConnection = FindObjectOfType<CheckInternetConnection>();
            if (checkInternetConnection && checkInternetConnection.showPopup(retryCheckConnection))
            {
                return;
            }
        }

        GameData.Instance.increaseLiveEventPlayedCount();
        GameData.Instance.savePlayerData();

        GameData.Instance.setLiveEventEndTimestamp(liveEvent.endTimestamp);

        //Type specific actions
        if (liveEvent.eventType == "HORDE")
        {
            GameData.Instance.setHordeSession(liveEvent);
        }
        else if (liveEvent.eventType == "BOSSFIGHT")
        {
            GameData.Instance.setBossFightEventSession(liveEvent);
        }

        TransitionManager.Instance.transitionTo("Game");

        SWRVE.EventBuilder swrveEvent = new SWRVE.EventBuilder();
        // The level is sent 1-based, so eventLevel 2 reports "HORDE LEVEL 3".
        swrveEvent.AddParam("name", liveEvent.eventType + " LEVEL " + (liveEvent.eventLevel + 1));
        SWRVE.SendEvent("liveEvent.start", swrveEvent);

        //Update SWRVE attributes for upcoming offers
        SWRVE.SendUserAttributes(false);
    }

    /// <summary>
    /// Passes when the event has no requirement or the console switch is on. The player's weapon
    /// level is the skill level plus one when the skill is unlocked, else 0, so a requirement of 20
    /// with an unlocked skill at level 19 passes. The dictionary indexer expects requiredWeaponName
    /// to be a key, which initializeWeaponRequirementFromSWRVE ensures for the names it sets.
    /// </summary>
    public bool isWeaponRequirementsMet(LiveEvent liveEvent)
    {
        if (liveEvent.requiredWeaponLevel == 0 || liveEvent.requiredWeaponName == string.Empty || _debugDisableWeaponRequirements)
        {
            return true;
        }

        Skill weaponSkill = GameData.Instance.getSkills().SkillsDictionary[liveEvent.requiredWeaponName];

        int weaponLevel = (!weaponSkill.IsLocked()) ? GameData.Instance.getSkillLevel(weaponSkill.Id) + 1 : 0;

        return (weaponLevel >= liveEvent.requiredWeaponLevel);
    }
    #endregion

    #region Util methods
    /// <summary>
    /// Keys live on the shared LiveEvents resource as Tournament, a two-digit id, an underscore and
    /// the attribute name. For example, id 7 with LiveEventConfig gives
    /// Tournament07_LiveEventConfig, while id 12 gives Tournament12.
    /// </summary>
    public static string getTournamentSWRVEAttribute(int tournamentId, string attributeName, string defaultValue = "")
    {
        string prefix = "Tournament" + (tournamentId < 10 ? "0" : string.Empty) + tournamentId;
        return SWRVE.GetResourceAttribute("LiveEvents", prefix + "_" + attributeName, defaultValue);
    }

    /// <summary>
    /// Builds one TournamentReward per valid Rewards entry, in string order, so "[1,1]=A;[2,10]=B"
    /// gives lastPosition 1 and 10. Only each range's end is used, and it also keys
    /// RankPointsRewards: "[2,10]=20" gives 20 rank points to the reward ending at 10. A reward
    /// with no matching end gets 0, and duplicate ends in RankPointsRewards keep the last value.
    /// </summary>
    public static List<TournamentReward> getTournamentRewards(int tournamentId)
    {
        string rewardsDef = getTournamentSWRVEAttribute(tournamentId, "Rewards", string.Empty);
        string rankPointsRewardsDef = getTournamentSWRVEAttribute(tournamentId, "RankPointsRewards", string.Empty);
        var list = new List<TournamentReward>();

        //add rank points rewards to dictionary
        System.Collections.Generic.Dictionary<int, int> rankPointsRewardsDictionary = new System.Collections.Generic.Dictionary<int, int>();
        var rankPointsRewardsArray = rankPointsRewardsDef.Split(';');
        foreach (var rankPointsReward in rankPointsRewardsArray)
        {
            string rankPointsRewardTrimmed = rankPointsReward.Trim();
            var rankPointsRewardsArrayInfo = rankPointsRewardTrimmed.Split('=');
            if(rankPointsRewardsArrayInfo.Length == 2)
            {
                var rankPointsRewardsArrayIndexes = rankPointsRewardsArrayInfo[0].Split(',');
                if (rankPointsRewardsArrayIndexes.Length == 2)
                {
                    int rankPointsRewardsArrayIndexEnd = 0;
                    int.TryParse(rankPointsRewardsArrayIndexes[1].Trim(']').Trim(), out rankPointsRewardsArrayIndexEnd);
                    int rankPointsRewardValue = 0;
                    int.TryParse(rankPointsRewardsArrayInfo[1].Trim(), out rankPointsRewardValue);
                    rankPointsRewardsDictionary[rankPointsRewardsArrayIndexEnd] = rankPointsRewardValue;
                }
            }
        }

        var rewardsArray = rewardsDef.Split(';');
        foreach (var reward in rewardsArray)
        {
            string rewardTrimmed = reward.Trim();
            var rewardArrayInfo = rewardTrimmed.Split('=');
            if (rewardArrayInfo.Length == 2)
            {
                var rewardArrayIndexes = rewardArrayInfo[0].Split(',');
                if (rewardArrayIndexes.Length == 2)
                {
                    int rewardArrayIndexEnd = 0;
                    int.TryParse(rewardArrayIndexes[1].Trim(']').Trim(), out rewardArrayIndexEnd);

                    var tournamentReward = new TournamentReward();
                    tournamentReward.lastPosition = rewardArrayIndexEnd;
                    tournamentReward.reward = new CustomReward(rewardArrayInfo[1].Trim());

                    tournamentReward.rankPoints = rankPointsRewardsDictionary.ContainsKey(rewardArrayIndexEnd) ? rankPointsRewardsDictionary[rewardArrayIndexEnd] : 0;
                    list.Add(tournamentReward);
                }
            }
        }

        return list;
    }
    #endregion

    #region Console commands methods
    /// <summary>
    /// Sets the event filter and re-requests tournaments so the filter takes effect. Unparsable
    /// text becomes 0, since TryParse writes 0, and 0 shows every tournament as running; pass -1 to
    /// return to normal.
    /// </summary>
    private void eventTypeCmd(string args)
    {
        if (args != string.Empty)
        {
            _debugEventTypeToShow = -1;
            int.TryParse(args, out _debugEventTypeToShow);
            requestTournaments();
        }
    }

    /// <summary>
    /// 0 or unparsable text disables weapon requirements, and any other integer enables them. Empty
    /// args change nothing.
    /// </summary>
    private void eventWepReqCmd(string args)
    {
        if (args != string.Empty)
        {
            int arg = 0;
            int.TryParse(args, out arg);
            _debugDisableWeaponRequirements = (arg == 0);
        }
    }
    #endregion
}
