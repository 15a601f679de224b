/*
 * Writes a time span and a rank-point bonus into two UI texts, the points through a localized
 * template.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class GlobalRankTimeHandler : MonoBehaviour {
    public Text time;
    public Text rankPoints;
    
    public void SetRankTime(TimeSpan time, int rankPoints) {
        this.time.text = time.ToString();
        this.rankPoints.text = string.Format(Localizer.text("BONUS_RANK_POINTS"), rankPoints); ;
    }
}
