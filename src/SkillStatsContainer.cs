/*
 * Plain data holder for a skill stat row: its two texts, a starting width, a rect and an active
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillStatsContainer : MonoBehaviour {
    public Text skillCurrentText;
    public Text skillNextText;
    public float startWidth = 0;
    public RectTransform rectTrans;
    public bool isActive = false;
}
