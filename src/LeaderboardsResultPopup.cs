/*
 * Shows the event time on the results popup and offers two helpers for the local player's
 * advancement: one reorders a row list and the other starts the row animation with one-based
 * ranks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsResultPopup : MonoBehaviour
{
    public LiveEventTimer liveEventTimer;
    public LeaderboardHandler leaderboardHandler;
    public Text currentScore;

    public void Start()
    {
        currentScore.text = liveEventTimer.getTimeString();
    }

    public void swapPlayerPosition(List<LeaderboardPlayer> players, int initialPlayerPosition, int currentPlayerPosition)
    {
        // Indices are zero-based; nothing happens unless the entry moved to a smaller, better
        // index.
        if(currentPlayerPosition >= initialPlayerPosition)
        {
            return;
        }
        // Example: initial 4 and current 1 move the entry at index 1 to index 4 with rank 5, while
        // the entries at 2 to 4 move up one slot with their ranks lowered by one.
        LeaderboardPlayer currentPlayerAtPosition = players[currentPlayerPosition];
        currentPlayerAtPosition.localPosition = initialPlayerPosition + 1;

        for (int i=currentPlayerPosition; i < initialPlayerPosition; ++i)
        {
            LeaderboardPlayer upPlayerAtPosition = players[i + 1];
            upPlayerAtPosition.localPosition = upPlayerAtPosition.localPosition - 1;
            players[i] = upPlayerAtPosition;
        }
        players[initialPlayerPosition] = currentPlayerAtPosition;
    }

    public void startSwapAnimation(int initialPlayerPosition, int currentPlayerPosition)
    {
        if(initialPlayerPosition > currentPlayerPosition)
        {
            leaderboardHandler.AnimatePlayerAdvancement(initialPlayerPosition + 1, currentPlayerPosition + 1);
        }
    }
}
