/*
 * Shows the leading players of the tournament leaderboard as name and time rows during a live
 * event session. OnEnable gathers each row's Text fields and hides the rows. It then looks up the
 * local leaderboard id, which leads to a score request whose callback fills the rows. Both
 * requests share one failure counter, so three failures in total stop all further retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class LiveEventTopPlayers : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    GameObject[] topPlayersObjects;
    int nrOfPositions;
    /// <summary>
    /// Names and time strings are cut to this many characters.
    /// </summary>
    const int MAX_LENGTH = 8;

    int localLeaderboardID;
    List<Text> topPlayersPoints = new List<Text>();
    List<Text> topPlayersNames = new List<Text>();

    /// <summary>
    /// The counter is shared by both requests: one id failure followed by two score failures is
    /// enough to stop retrying.
    /// </summary>
    int _failedRequestCount;

    void Awake()
    {
        if (!GameData.Instance.isLiveEventSession())
        {
            gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        for (int i = 0; i < topPlayersObjects.Length; i++)
        {
            // Text fields are looked up once here so that DisplayTopPlayers can index them by row.
            topPlayersNames.Add(topPlayersObjects[i].GetComponent<LiveEventTopPlayerObject>().Name);
            topPlayersPoints.Add(topPlayersObjects[i].GetComponent<LiveEventTopPlayerObject>().Points);
            topPlayersObjects[i].SetActive(false);
        }

        StartCoroutine(GetPlayerLeaderboardId(0.0f));
    }

    void OnDisable()
    {
    }

    IEnumerator GetPlayerLeaderboardId(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.GetLeaderboardId(GameData.Instance.getSessionLiveEvent().tournamentId, GetPlayerLeaderboardIdCompleted);
    }

    void GetPlayerLeaderboardIdCompleted(bool success, int leaderboardId)
    {
        if (!success)
        {
            _failedRequestCount++;
            if(_failedRequestCount < 3)
                StartCoroutine(GetPlayerLeaderboardId(1.0f));
            return;
        }

        localLeaderboardID = leaderboardId;
        // Scores are only requested for ids above zero; otherwise the rows stay hidden.
        if (localLeaderboardID > 0)
        {
            StartCoroutine(RequestPlayerScores(0f));
        }
    }

    void DisplayTopPlayers(bool success, List<PlayerRecord> recordList)
    {
        if (!success)
        {
            _failedRequestCount++;
            if (_failedRequestCount < 3)
                StartCoroutine(RequestPlayerScores(1.0f));
            return;
        }

        // With fake data exactly three rows are filled; otherwise there is one row for each
        // returned record.
        if (LeaderboardController.UseFakeData)
        {
            nrOfPositions = 3;
        }
        else
        {
            nrOfPositions = recordList.Count;
        }


        for (int i = 0; i < nrOfPositions; i++)
        {
            // Scores are in hundredths of a second, so multiplying by ten gives milliseconds: 6543
            // becomes 65430 ms, which is formatted as 01:05.430 and then cut to 01:05.43.
            TimeSpan timeSpan = System.TimeSpan.FromMilliseconds(recordList[i].Score * 10);

            topPlayersObjects[i].SetActive(true);

            // The player's own row is tinted white; the other rows keep their existing colors.
            if (recordList[i].IsPlayer)
            {
                topPlayersPoints[i].color = Color.white;
                topPlayersNames[i].color = Color.white;
            }

            string currentScore = string.Format("{0:00}:{1:00}.{2:000}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);

            if (currentScore.Length > MAX_LENGTH)
                currentScore = currentScore.Substring(0, MAX_LENGTH);

            string displayName = recordList[i].Name;
            if (displayName.Length > MAX_LENGTH)
                displayName = displayName.Substring(0, MAX_LENGTH);

            topPlayersPoints[i].text = currentScore;
            topPlayersNames[i].text = displayName;
        }

    }

    IEnumerator RequestPlayerScores(float display)
    {
        yield return new WaitForSecondsRealtime(display);
        LeaderboardController.Instance.getScores(localLeaderboardID, 0, 3, DisplayTopPlayers);
    }

    /// <summary>
    /// Only the first nrOfPositions rows, as set by the last display, are toggled.
    /// </summary>
    void HideTopPlayers()
    {
        for (int i = 0; i < nrOfPositions; i++)
        {
            topPlayersObjects[i].SetActive(false);
        }
    }

    void ShowTopPlayers()
    {
        for (int i = 0; i < nrOfPositions; i++)
        {
            topPlayersObjects[i].SetActive(true);
        }
    }
}
