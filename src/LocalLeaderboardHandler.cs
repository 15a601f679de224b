/*
 * Builds the local tournament view. It first creates one row per player in playersContainer, then
 * creates reward groups in contentPanel and stacks each group's rows inside it, and finally
 * scrolls to the user's row. Init sizes everything through positionElementsAndCalculateTotalSize
 * and keeps the row transforms and their y positions so the advancement animation can move them
 * later. The handler is also the snap parent handed to each TrophyGroup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LocalLeaderboardHandler : MonoBehaviour, ISnapParent
{
    public RectTransform snapParent;
    public GameObject trophyGroup;
    public RectTransform contentPanel;
    public RectTransform playersContainer;
    public List<rewardCurrencyIcon> hc;
    public List<rewardCurrencyIcon> coin;
    public Sprite coinIcon;
    public Sprite hcIcon;
    public Sprite rpIcon;
    
    public LeaderboardAnimation LeaderboardAnimation;
    public GameObject PlayerPrefab;

    /// <summary>
    /// Y of each positioned row, in order; read together with playersRects by LeaderboardAnimation.
    /// </summary>
    private List<float> playersPositions;
    private List<RectTransform> playersRects;

    [Serializable]
    public struct rewardCurrencyIcon
    {
        public int startValue;
        public Sprite icon;
    }

    public void Init(List<LeaderboardPlayer> players, List<TournamentReward> awards)
    {
        playersPositions = new List<float>();
        playersRects = new List<RectTransform>();

        // Stays 0 if no row is the user's, so the scroll then targets the first row.
        int indexOfLocalPlayer = 0;

        for (int i = 0; i < players.Count; i++)
        {
            playersRects.Add(createPlayer(players[i], i));
            var player = players[i];
            if (player.isLocalPlayer)
            {
                indexOfLocalPlayer = i;
            }
        }

        List<int> groupsCounts = new List<int>();
        List<TournamentReward> groupAwards = new List<TournamentReward>();

        // Tiers are visited from the smallest lastPosition up, and each player is removed once
        // counted, so a player joins only the first tier covering their rank. Example: tiers
        // ending at 3 and 10 with ranks 1 to 12 give groups of 3 and 7, and ranks 11 and 12 join
        // no group. The grouped players are removed from the caller's list.
        awards.Sort(delegate(TournamentReward a, TournamentReward b)
        {
            return (a.lastPosition).CompareTo(b.lastPosition);
        });
        for (int i = 0; i < awards.Count; i++)
        {
            int playersCreated = 0;
            for (int j = 0; j < players.Count; j++)
            {
                var player = players[j];
                if (player.localPosition <= awards[i].lastPosition)
                {
                    playersCreated++;
                    players.RemoveAt(j);
                    j--;
                }
            }
            // Tiers with no players get no count and no group award, so groupsCounts stays in step
            // with groupAwards, which is indexed by group.
            if (playersCreated > 0)
            {
                groupsCounts.Add(playersCreated);
                groupAwards.Add(awards[i]);
            }
        }

        float totalSize = positionElementsAndCalculateTotalSize(groupAwards, groupsCounts);

        float contentSideSpaceSize = 150;
        contentPanel.sizeDelta = new Vector2(contentPanel.sizeDelta.x, totalSize);
        // Rows span the content width less 150, and the container is moved to last sibling so the
        // rows draw over the groups.
        playersContainer.sizeDelta = new Vector2(contentPanel.rect.width - contentSideSpaceSize, playersContainer.sizeDelta.y);
        playersContainer.SetAsLastSibling();
        // Rows are placed by list index, so the list is expected in rank order for each row to
        // land in its tier's group. Rows past the last group keep their spawn position.
        LeaderboardAnimation.AnimateScrollToPosition(-playersRects[indexOfLocalPlayer].localPosition.y, 1f);
    }

    private float positionElementsAndCalculateTotalSize(List<TournamentReward> awards, List<int> groupsCounts)
    {
        // Rows sit 1 apart, and a group pads 15 above and below, or 70 for a single row and 25 for
        // two.
        float delta = 1;
        float groupSeparationSpace = 30 / 2;
        float playerHeight = PlayerPrefab.GetComponent<RectTransform>().sizeDelta.y;
        float contentHeight = 0;
        int k = 0;
        for (int i = 0; i < groupsCounts.Count; i++)
        {
            float topBottomMargin = groupSeparationSpace;
            int groupCount = groupsCounts[i];
            if (groupCount == 1)
            {
                topBottomMargin = 70;
            }
            else if (groupCount == 2)
            {
                topBottomMargin = 25;
            }

            // Example with 100-high rows and three players: 1*2 + 2*15 + 300 = 332.
            float groupHeight = delta * (groupsCounts[i] - 1) + 2 * topBottomMargin;
            groupHeight += groupsCounts[i] * playerHeight;
            // Even-numbered groups get their Image disabled, so groups alternate with and without
            // it.
            createGroup(awards[i], i % 2 == 0, -contentHeight, groupHeight);

            contentHeight += topBottomMargin;
            for (int j = 0; j < groupCount; j++)
            {
                // Each row is centred in its slot, measured downward from the content top.
                playersRects[k].localPosition = new Vector2(0, -(contentHeight + playerHeight * 0.5f));
                playersPositions.Add(playersRects[k].localPosition.y);
                contentHeight += playerHeight;
                k++;
                if (j < groupCount - 1)
                    contentHeight += delta;
            }
            contentHeight += topBottomMargin;
        }
        return contentHeight;
    }
    
    private RectTransform createPlayer(LeaderboardPlayer player, int index)
    {
        var newPlayer = Instantiate(PlayerPrefab, playersContainer, false);
        LeaderboardPlayerHandler leaderboardPlayerHandler = newPlayer.GetComponent<LeaderboardPlayerHandler>();
        leaderboardPlayerHandler.SetPlayer(player);
        RectTransform rect = newPlayer.GetComponent<RectTransform>();
        return rect;
    }

    private void createGroup(TournamentReward award, bool showBackground, float position, float height)
    {
        GameObject element = Instantiate(trophyGroup, contentPanel, false);
        element.name = "LocalGroup";
        var elementHandler = element.GetComponent<TrophyGroup>();
        elementHandler.SetPlayersAndReward(award, this);

        if (showBackground)
        {
            Image image = element.GetComponent<Image>();
            image.enabled = false;
        }

        RectTransform rectTransform = element.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
        rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, position);
    }

    public RectTransform GetSnapParent()
    {
        return snapParent;
    }

    public void AnimatePlayerAdvancement(int startPosition, int endPosition)
    {
        LeaderboardAnimation.AnimatePlayerAdvancement(playersRects, playersPositions, startPosition, endPosition);
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            LeaderboardAnimation.AnimatePlayerAdvancement(playersRects, playersPositions, 15, 5);
        }
    }
}
