/*
 * Tracks the player's trophy progress and reports completions. Gameplay code passes a value,
 * optionally with condition pairs, into SetTrophyProgress or its list and additive wrappers. That
 * method clamps the value, filters by legacy, lock and condition checks, and writes through
 * GameData. When the target is reached it marks the trophy claimable, queues a notification, sends
 * an analytics event, raises TrophyCompleted and increments a shared Redis counter. ClaimTrophy
 * later clears the flag and counts the trophy toward its tier, and Redis holder counts are fetched
 * on a throttled schedule and turned into percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class TrophiesManager {

    /// <summary>
    /// Every Redis call here targets database 1 and the hash named by TROPHIES_HASHSET_ID.
    /// </summary>
    private const int TROPHIES_REDIS_ID = 1;
    private const string TROPHIES_HASHSET_ID = "TROPHIES";

    /// <summary>
    /// Keeps the overlay component added by DebugListTrophyProgress so it can be destroyed later.
    /// </summary>
    private static DebugTrophyRoomDisplay debugTrophyDisplay;

    /// <summary>
    /// Raised by SetTrophyProgress when stored progress first reaches the target; TrophyClaimed is
    /// raised by ClaimTrophy.
    /// </summary>
    public static Action<Trophy> TrophyCompleted;    
    public static Action<Trophy> TrophyClaimed;

    /// <summary>
    /// Each trophy in the list gets the same value and conditions, and the conditions decide which
    /// of them accept it.
    /// </summary>
    public static void SetListTrophyProgress(List<Trophy> trophies, int progress, Dictionary<string, string> conditions = null)
    {
        for (int i = 0; i < trophies.Count; i++)
        {
            SetTrophyProgress(trophies[i], progress, conditions);
        }
    }

    public static void AddListTrophyProgress(List<Trophy> trophies, int progress, Dictionary<string, string> conditions = null)
    {
        for (int i = 0; i < trophies.Count; i++)
        {
            AddTrophyProgress(trophies[i], progress, conditions);
        }
    }

    public static void SetTrophyProgress(Trophy trophy, int progress, Dictionary<string, string> conditions = null)
    {
        if (trophy.Legacy)
            return;

        // With target 100 and stored progress 90, a request of 150 is clamped to 100 and completes
        // the trophy.
        int clampedProgress = Mathf.Clamp(progress, 0, trophy.TargetValueProgress);
        int trophyCurrentProgress = GameData.Instance.GetTrophyProgress(trophy);
        // Once stored progress reaches the target it is never changed again, not even lowered.
        // Equal values are skipped too, so the completion block runs once per trophy.
        bool changedFromCurrent = trophyCurrentProgress != clampedProgress && trophyCurrentProgress < trophy.TargetValueProgress;
        // A trophy counts as locked while too few trophies of its tier have been claimed, and
        // progress sent while it is locked is dropped.
        bool isTrophyLocked = trophy.IsLocked();

        if (changedFromCurrent && !isTrophyLocked)
        {
            bool correctConditions = checkConditions(trophy, conditions);
            if (correctConditions)
            {
                GameData.Instance.SetTrophyProgress(trophy, clampedProgress);

                if (clampedProgress == trophy.TargetValueProgress)
                {
                    // Requires a saved entry for this Id, because the dictionary indexer throws on
                    // a missing key.
                    GameData.Instance.GetTrophiesData()[trophy.Id].ReadyToClaim = true;
                    GameData.Instance.GetTrophiesNotificationsQueue().Add(trophy.Id);
                    SendEventGained(trophy.Id, trophy.Tier.NameId);

                    if (TrophyCompleted != null)
                    {
                        TrophyCompleted(trophy);
                    }

                    // Raises the holder count on the server and in local saved data.
                    saveTrophyCompletionRedis(trophy.Id);
                }
            }
        }
    }

    /// <summary>
    /// A call matches unless it supplies a key that the trophy also lists with a different value.
    /// Keys the trophy does not list are ignored, and so are trophy conditions the call leaves out;
    /// null matches everything. For example, a trophy with ITEM=COINS rejects {ITEM: GEMS} but
    /// accepts {ID: TESLA_GUN}.
    /// </summary>
    private static bool checkConditions(Trophy trophy, Dictionary<string, string> conditions)
    {
        if (conditions == null)
        {
            return true;
        }

        for (int i = 0; i < trophy.Conditions.Count; i++)
        {
            string conditionName = trophy.Conditions[i].ConditionName;
            string conditionValue = trophy.Conditions[i].ConditionValue;
            if (conditions.ContainsKey(conditionName))
            {
                if (!conditions[conditionName].Equals(conditionValue))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public static void ClaimTrophy(Trophy trophy)
    {
        GameData.Instance.GetTrophiesData()[trophy.Id].ReadyToClaim = false;
        // This per-tier count is what Trophy.IsLocked compares against, so claiming trophies can
        // unlock others in the same tier.
        GameData.Instance.FinishedTrophiesAmount[trophy.Tier]++;

        SendEventClaimedReward(trophy.Id, trophy.Tier.NameId);

        if (TrophyClaimed != null)
        {
            TrophyClaimed(trophy);
        }
    }

    public static void AddTrophyProgress(Trophy trophy, int progress, Dictionary<string, string> conditions = null)
    {
        // Adds to the stored value and lets the set path clamp it: with 40 stored and 15 added,
        // the request is 55.
        int currentProgress = GetPlayerTrophyProgress(trophy);
        SetTrophyProgress(trophy, currentProgress + progress, conditions);
    }

    public static void SetTrophyProgressToCompleted(Trophy trophy)
    {
        // Passes no conditions, so the condition check always passes; legacy and locked trophies
        // are still skipped.
        SetTrophyProgress(trophy, trophy.TargetValueProgress);
    }

    public static int GetPlayerTrophyProgress(Trophy trophy)
    {
        return GameData.Instance.GetTrophyProgress(trophy);
    }

    /// <summary>
    /// Rebuilds progress from totals already held in saved data. Repeated runs do no harm, because
    /// equal values are skipped and completed trophies stay frozen.
    /// </summary>
    public static void RetroactivelyActivateTrophies()
    {
        PioneerTrophies trophies = GameData.Instance.getTrophies();
        PioneerSkills skills = GameData.Instance.getSkills();

        // Zeroing the timestamp makes the next UpdateTrophiesSuccessfulPlayersAmounts call query
        // Redis regardless of the interval.
        GameData.Instance.SetLastTrophiesRedisRequestTimestamp(0);

        int coins = GameData.Instance.getCoins();
        int gems = GameData.Instance.getGems();
        int crystals = GameData.Instance.getCrystals();
        int starsFromBossfights = GameData.Instance.getStarsCount();
        int level = GameData.Instance.getHighestCompletedLevel() + 2;//Add 2 because it's index starts at 0
        int eventLevel = GameData.Instance.getPlayerRankLevel();

        // The same list is fed once per resource, and the ITEM condition routes each value to
        // matching trophies. Trophies without an ITEM condition receive each value in turn.
        SetListTrophyProgress(trophies.CollectSomethingTrophies, coins, new Dictionary<string, string> { { "ITEM", "COINS" } });
        SetListTrophyProgress(trophies.CollectSomethingTrophies, gems, new Dictionary<string, string> { { "ITEM", "GEMS" } });
        SetListTrophyProgress(trophies.CollectSomethingTrophies, crystals, new Dictionary<string, string> { { "ITEM", "CRYSTALS" } });
        SetListTrophyProgress(trophies.CollectSomethingTrophies, GameData.Instance.getNumberOfStarsFromBossFights(), new Dictionary<string, string> { {"ITEM", "STARS"}, {"ISBOSSFIGHT", "TRUE"}});
        SetListTrophyProgress(trophies.ReachPlanetTrophies, level);
        SetListTrophyProgress(trophies.PerfectBossFightsTrophies, GameData.Instance.getNumberOfBossMissionsWithThreeStars());
        SetListTrophyProgress(trophies.AdvanceInEventsTrophies, eventLevel);

        if (GameData.Instance.isTutorialCompleted())
        {
            SetTrophyProgressToCompleted(trophies.FinishTutorial);
        }

        // Each of these Ids must exist in SkillsDictionary, or the lookup throws.
        List<string> levelableSkills = new List<string> { "TESLA_GUN", "HEALTH_PACK", "GRENADE"};

        for (int i = 0; i < levelableSkills.Count; i++)
        {
            Skill skill = skills.SkillsDictionary[levelableSkills[i]];
            bool isSkillLocked = skill.IsLocked();
            int level_ = GameData.Instance.getSkillLevel(levelableSkills[i]) + 1;//with level in 0 index player actually owns 1 level
            if (!isSkillLocked)
            {
                // Only unlocked skills count, and the ID condition sends each skill's level to
                // that skill's trophies.
                SetListTrophyProgress(trophies.LevelUpItemsTrophies, level_, new Dictionary<string, string> { { "ID", skill.Id } });
            }
        }
    }

    /// <summary>
    /// Derives upgrade progress from saved base slots by counting, for each band of three levels,
    /// the slots at that band or above. Slot levels 0, 1, 4 and 7 group into {0:2, 3:1, 6:1}, and
    /// the cumulative loop turns this into {0:4, 3:2, 6:1}.
    /// </summary>
    public static void RetroactivelyActivateBaseBuildingTrophies()
    {
        List<BaseBuilderSlotData> slots = GameData.Instance.GetBaseBuilderData().Slots;
        if (slots.Count == 0)
        {
            return;
        }
        //First calculate how many parts are in each group {stateNumber: amountOfParts}
        Dictionary<int, int> partsForState = slots.GroupBy(x => (int)(x.Level / 3) * 3).ToDictionary(x => x.Key, x => x.Count());

        //After that iterate backwards and check each opened part of previous groups
        for (int i = 0; i <= slots.Max(x => x.Level) / 3; i++)
        {
            int state = i * 3;
            // Empty bands are added with zero so the loop can index every band from 0 up to the
            // highest.
            if (!partsForState.ContainsKey(state))
                partsForState.Add(state, 0);
            if (partsForState[state] > 0)
            {
                // Higher bands are processed after lower ones, so a band still holds only its own
                // count when it is pushed down. Each lower band therefore ends with exactly the
                // slots at or above it.
                for (int j = i - 1; j >= 0; j--)
                {
                    int prevState = j * 3;
                    partsForState[prevState] = partsForState[prevState] + partsForState[state];
                }
            }
        }

        List<Trophy> upgradeBaseBuildingTrophies = GameData.Instance.getTrophies().UpgradeBaseBuildingsTrophies;
        for (int i = 0; i < upgradeBaseBuildingTrophies.Count; i++)
        {
            foreach (KeyValuePair<int, int> pair in partsForState)
            {
                if (pair.Value > 0)
                {
                    // Every trophy is offered every non-empty band. The LEVEL condition keeps each
                    // trophy to its own band, while trophies without one accept each band in turn.
                    SetTrophyProgress(upgradeBaseBuildingTrophies[i], pair.Value, new Dictionary<string, string> { { "LEVEL", pair.Key.ToString() } });
                }
            }
        }

    }

    private static void SendEventGained(string trophyid, string tierId)
    {
        SWRVE.EventBuilder builder = CreateTrophyPayload(trophyid, tierId);
        SWRVE.SendEvent("player.gainedTrophy", builder);
    }

    private static void SendEventClaimedReward(string trophyid, string tierId)
    {
        SWRVE.EventBuilder builder = CreateTrophyPayload(trophyid, tierId);
        SWRVE.SendEvent("trophyRoom.claimedReward", builder);
    }

    private static SWRVE.EventBuilder CreateTrophyPayload(string trophyid, string tierId)
    {
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("id", trophyid);
        builder.AddParam("groupTrohpy", tierId);
        builder.AddParam("playerLevel", GameData.Instance.getPlayerLevel());

        // topMission is the highest completed level plus 1, or plus 2 for reach-planet trophies.
        // The +2 is the same offset RetroactivelyActivateTrophies uses for levels.
        int sumNodeMaps = 1;
        if (GameData.Instance.getTrophies().ReachPlanetTrophies.Exists(x => x.Id.Equals(trophyid)))
        {
            sumNodeMaps = 2;
        }
        builder.AddParam("topMission", GameData.Instance.getHighestCompletedLevel() + sumNodeMaps);

        return builder;
    }

    public static void DebugListTrophyProgress(string args)
    {
        PioneerTrophies trophies = GameData.Instance.getTrophies();
        List<string> trophiesIds = trophies.TrophiesDictionary.Keys.ToList();

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < trophiesIds.Count; i++)
        {
            Trophy trophy = trophies.TrophiesDictionary[trophiesIds[i]];
            sb.Append(string.Format("{0,-4}", (i + 1)));
            sb.Append(" ");
            sb.Append(string.Format("{0,-40}", trophy.Id));
            sb.Append(" ");
            sb.Append(GameData.Instance.GetTrophyProgress(trophy));
            sb.Append("/");
            sb.Append(string.Format("{0,-10}", trophy.TargetValueProgress));
            sb.Append(GameData.Instance.GetTrophiesData()[trophy.Id].SuccessfulPlayersAmount + " PLAYERS");
            sb.AppendLine();
        }

        // An argument of "0" removes the overlay; any other value adds one to the GameData object
        // if none exists yet.
        if (args.Equals("0"))
        {
            if (debugTrophyDisplay != null)
                GameObject.Destroy(debugTrophyDisplay);
        }
        else
        {
            if (debugTrophyDisplay == null)
                debugTrophyDisplay = GameData.Instance.gameObject.AddComponent<DebugTrophyRoomDisplay>();
        }
    }

    public static void DebugSetAllTrophiesProgress(string param)
    {
        // int.Parse throws on non-numeric input. Values go through the normal set path, so legacy,
        // locked and already completed trophies are left unchanged.
        int progress = int.Parse(param);
        PioneerTrophies trophies = GameData.Instance.getTrophies();
        List<string> trophiesIds = trophies.TrophiesDictionary.Keys.ToList();
        for (int i = 0; i < trophiesIds.Count; i++)
        {
            SetTrophyProgress(trophies.TrophiesDictionary[trophiesIds[i]], progress);
        }

        GameData.Instance.savePlayerData();
    }

    public static void DebugSetTrophyProgress(string param)
    {
        // Expects an index and a progress separated by a single space, such as "3 10", which sets
        // the third trophy to 10. The index is 1-based to match the overlay's row numbers, and any
        // other argument count is ignored.
        string[] args = param.Split(' ');

        if (args.Length != 2)
        {
            return;
        }

        int trophyIndex = int.Parse(args[0]);
        int progress = int.Parse(args[1]);

        PioneerTrophies trophies = GameData.Instance.getTrophies();
        List<string> trophiesIds = trophies.TrophiesDictionary.Keys.ToList();
        // An index of 0 or one past the count throws.
        string trophyId = trophiesIds[trophyIndex - 1];
        Trophy trophy = trophies.TrophiesDictionary[trophyId];

        SetTrophyProgress(trophy, progress);

        GameData.Instance.savePlayerData();
    }

    /// <summary>
    /// Method used to Reset the Redis db related to trophies
    /// </summary>
    public static void DebugResetTrophiesRedis()
    {
        callRedisCommand("DEL");
    }

    public static void UpdateTrophiesSuccessfulPlayersAmounts()
    {
        long lastRedisCallTimestamp = GameData.Instance.GetLastTrophiesRedisRequestTimestamp();
        long currentTimestamp = Utils.getSystemTimestamp();
        // The interval is in seconds and defaults to 600. Because RetroactivelyActivateTrophies
        // zeroes the stored time, the first call after it always fetches.
        long intervalBetweenCallsInSeconds = SWRVE.GetResourceAttribute("SWIM", "RedisTrophiesRequestsInterval", 600);

        if (currentTimestamp - lastRedisCallTimestamp > intervalBetweenCallsInSeconds)
        {
            // The timestamp changes only inside parseRedisGetAllResponse, so a reply with no
            // results leaves the next call free to retry.
            callRedisCommand("HGETALL", parseRedisGetAllResponse);
        }

        // These logs run whether or not the fetch was sent.
        CrashlyticsHelper.Log("Redis command HGETALL called");
        CrashlyticsHelper.SetKeyValue("RedisUsed", true);
    }

    public static float GetPercentageOfPlayersThatHaveTrophy(string trophyId)
    {
        // The FinishTutorial trophy's holder count is the total: 50 holders against 200 tutorial
        // holders gives 25. A total of zero or less gives 0, and the result is capped at 100.
        float currentTrophy = GameData.Instance.GetTrophiesData()[trophyId].SuccessfulPlayersAmount;
        Trophy totalTrophy = GameData.Instance.getTrophies().FinishTutorial;
        float allTrophies = GameData.Instance.GetTrophiesData()[totalTrophy.Id].SuccessfulPlayersAmount;

        if (allTrophies <= 0)
        {
            return 0;
        }

        return Mathf.Clamp(currentTrophy * 100 / allTrophies, 0f, 100f);
    }

    private static void saveTrophyCompletionRedis(string trophyId, Action<string> successAction = null)
    {
        // HINCRBY adds 1 to this trophy's field in the shared hash, and the local count goes up at
        // once without waiting for the reply.
        callRedisCommand("HINCRBY", successAction, trophyId, "1");

        Dictionary<string, SavedTrophyData> trophiesData = GameData.Instance.GetTrophiesData();
        trophiesData[trophyId].SuccessfulPlayersAmount++;

        CrashlyticsHelper.Log("Redis command HINCRBY called");
        CrashlyticsHelper.SetKeyValue("RedisUsed", true);
    }

    private static void parseRedisGetAllResponse(string response)
    {
        // Drops the first and last characters and splits the rest on commas into key=value
        // entries, so "{A=3,B=5}" yields A→3 and B→5. int.Parse throws on a malformed value.
        string[] bareKeyPairs = response.Substring(1, response.Length - 2).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        Dictionary<string, SavedTrophyData> trophiesData = GameData.Instance.GetTrophiesData();
        List<string> trophiesIds = trophiesData.Keys.ToList();
        for (int i = 0; i < trophiesIds.Count; i++)
        {
            // All counts are zeroed first, so trophies missing from the reply read as 0; Ids that
            // are not in saved data are ignored.
            trophiesData[trophiesIds[i]].SuccessfulPlayersAmount = 0;
        }

        for (int i = 0; i < bareKeyPairs.Length; i++)
        {
            string[] keyValuePair = bareKeyPairs[i].Split('=');
            string trophyId = keyValuePair[0].Trim();
            int amount = int.Parse(keyValuePair[1]);

            if (trophiesData.ContainsKey(trophyId))
            {
                trophiesData[trophyId].SuccessfulPlayersAmount = amount;
            }
        }

        // Recording the time only after a reply is parsed is what throttles the periodic fetch.
        GameData.Instance.SetLastTrophiesRedisRequestTimestamp(Utils.getSystemTimestamp());
    }

    /// <summary>
    /// Method used to call a redis command, that will likely use the trophies hash table always and will always be sent to the 1st redis db
    /// </summary>
    static void callRedisCommand(string command, Action<string> successAction = null, params string[] arguments)
    {
        // The coroutine runs on GameData's MonoBehaviour, so it lives only as long as that object.
        GameData.Instance.StartCoroutine(coroutineRedisCommand(command, successAction, arguments));
    }

    private static System.Collections.IEnumerator coroutineRedisCommand(string command, Action<string> successAction = null, params string[] arguments)
    {
        Swim.Social.RedisCommandInvokeAsk redisAsk = Swim.Social.SocialSDK.RedisCommandInvoke(TROPHIES_REDIS_ID, command, TROPHIES_HASHSET_ID, arguments);
        yield return redisAsk;
        // successAction is called once per returned string, and nothing is called when no results
        // come back.
        if (redisAsk.Result_Strings != null)
        {
            foreach (string response in redisAsk.Result_Strings)
            {
                if (successAction != null)
                {
                    successAction(response);
                }
            }
        }
    }

}
