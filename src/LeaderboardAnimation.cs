/*
 * Animates one leaderboard entry climbing from rank startPosition up to endPosition, both
 * one-based. The coroutine lifts the entry and slides each entry between the two ranks down one
 * slot with staggered delays. It then moves the lifted entry into the target slot while scrolling
 * the list to center it, sets it down and updates its rank display. All targets are read from
 * local positions before anything moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LeaderboardAnimation : MonoBehaviour {
    public ScrollRect ScrollRect;
    public RectTransform ScrollContent;

    public void AnimatePlayerAdvancement(List<RectTransform> players, List<float> positions, int startPosition, int endPosition)
    {
            StartCoroutine(animationCoroutine(players, positions, startPosition, endPosition));
    }

    IEnumerator animationCoroutine(List<RectTransform> players, List<float> positions, int startPosition, int endPosition)
    {
        // Ranks are one-based, so one is subtracted to index players; the shifting loop only runs
        // when startPosition is greater than endPosition.
        int currentPlayerListIndex = startPosition - 1;
        int startPlayerListIndex = endPosition - 1;

        // This is read before any tween starts, so it is the target slot's original offset from
        // the top.
        float currentPlayerTargetPosition = getCenterPosition(players[startPlayerListIndex]);
        //save moving time to generate linear relative movement
        float animDelay;
        int animDelayInvertId;

        yield return new WaitForSeconds(1f);

        animatePlayerPickup(players[currentPlayerListIndex], 1f);

        yield return new WaitForSeconds(1f);

        //switch to top layer
        players[currentPlayerListIndex].SetAsLastSibling();
        //animate player switch
        animDelay = 2.5f / (currentPlayerListIndex - startPlayerListIndex);
        // This is the number of shifted entries. Counting it down gives the entry nearest the
        // mover zero delay and the top one the longest: for start 5 and end 2, indices 1 to 3
        // shift with delays 1.67, 0.83 and 0.
        animDelayInvertId = currentPlayerListIndex - startPlayerListIndex;
        for(int i = startPlayerListIndex; i < currentPlayerListIndex; i++)
        {
            animDelayInvertId--;
            // Each entry moves to the slot of the entry below it, and ChangeRank(i + 2) gives it
            // that slot's one-based rank.
            animatePlayerMovement(players[i], - getCenterPosition(players[i + 1]), 1f, animDelay * animDelayInvertId);
            //change shirt colour so that first is golden, second is silver and then bonze
            players[i].GetComponent<LeaderboardPlayerHandler>().ChangeRank(i + 2);
        }
        //last element
        animatePlayerMovement(players[currentPlayerListIndex], -currentPlayerTargetPosition, 3f, 0);

        AnimateScrollToPosition(currentPlayerTargetPosition, 3f);

        yield return new WaitForSeconds(3f);

        animatePlayerPutDown(players[currentPlayerListIndex], 1f);

        yield return new WaitForSeconds(1f);

        //additional on reset
        players[currentPlayerListIndex].GetComponent<LeaderboardPlayerHandler>().ChangeRankAnim(startPlayerListIndex + 1);
    }

    void animatePlayerPutDown(RectTransform player, float animTime)
    {
        GameObject targetPlayerGO = player.gameObject;

        iTween.ScaleTo(targetPlayerGO, iTween.Hash(
            "scale", new Vector3(1f, 1f, 1f),
            "time", animTime,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutBounce));
    }

    void animatePlayerPickup(RectTransform player, float animTime)
    {
        GameObject targetPlayerGO = player.gameObject;

        iTween.ScaleTo(targetPlayerGO, iTween.Hash(
            "scale", new Vector3(1.2f, 1.2f, 1.2f),
            "time", animTime,
            "islocal", true,
            "easetype", iTween.EaseType.easeInBack));
    }

    /// <summary>
    /// Only Y is animated; local X and Z are set to zero, and easeInOutBack overshoots slightly
    /// before settling.
    /// </summary>
    void animatePlayerMovement(RectTransform player, float targetPosition, float animTime, float delay = 0f)
    {
        GameObject targetPlayerGO = player.gameObject;

        iTween.MoveTo(targetPlayerGO, iTween.Hash(
            "position", new Vector3(0f, targetPosition, 0f),
            "time", animTime,
            "delay", delay,
            "islocal", true,
            "easetype", iTween.EaseType.easeInOutBack));
    } 

    float getCenterPosition(RectTransform targetTransform)
    {
        //local position contains distance to top of the list
        return -targetTransform.localPosition.y;
    }

    public void AnimateScrollToPosition(
        float targetPosition,
        float animTime)
    {
        //the min and max position of the scroll rect
        float minPosition = 0f;
        float maxPosition = (ScrollContent.rect.height - ScrollRect.GetComponent<RectTransform>().rect.height);
        
        // Subtracting half the viewport height centers the target. With content 1000, viewport 400
        // and target 700, this gives 500, within the 0 to 600 range; a target of 100 gives -100
        // and clamps to 0.
        targetPosition = targetPosition - ScrollRect.GetComponent<RectTransform>().rect.height * 0.5f;

        targetPosition = Mathf.Clamp(targetPosition, minPosition, maxPosition);

        Vector3 targetPos = ScrollContent.localPosition;
        targetPos.y = targetPosition;

        iTween.MoveTo(ScrollContent.gameObject,
            iTween.Hash(
                "position", targetPos,
                "time", animTime,
                "islocal", true,
                "easetype", iTween.EaseType.easeInOutBack));
        
    }
}
