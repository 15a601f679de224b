/*
 * Shows one star of a mission as completed or empty and, when a text is assigned, that star's
 * condition description.
 */
using UnityEngine;
using UnityEngine.UI;


public class MissionStarUIHandler : MonoBehaviour
{
	public Text StarConditionText;

	public GameObject CompletedStar;

	public GameObject EmptyStar;

	public int StarIndex;

	public void SetStarCondition(StarCondition starCondition, int missionNumber)
	{
		SetStarState(missionNumber);
		// Called before the description is read from the condition script.
		starCondition.setStarConditionValue();
		if (StarConditionText)
		{
			StarConditionText.text = starCondition.starConditionScript.getDescription();
		}
	}

	public void SetStarState(int missionNumber)
	{
		// Mission numbers are one-based and star data is zero-based, so mission 1 reads index 0.
		int mission = missionNumber - 1;
		bool starObtained = GameData.Instance.isMissionStarObtained(mission, StarIndex);
		CompletedStar.SetActive(starObtained);
		EmptyStar.SetActive(!starObtained);
	}
}
