/*
 * Holds a quest result row's name, status image and reward texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestResultItem : MonoBehaviour
{
	public Text baseName;
	public Image statusImage;
	public Text xpRewardText;
	public Text coinRewardText;
}
