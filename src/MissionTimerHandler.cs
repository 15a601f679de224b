using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Actual functionality of mission timer under the 3 mission icons in the gameplay scenes.
/// </summary>
public class MissionTimerHandler : MonoBehaviour
{
    public Text timerText;  //display for mm:ss timer
    private float _timeElapsed; //how long the timer has been going now

    void Start()
    {
        _timeElapsed = 0; //reset timer
		
        int sessionLevel = GameData.Instance.getSessionLevel();
        Mission mission = GameData.Instance.GetCurrentMission();
        bool haveTimerMission = false;
        StarConditionScript timerStarCondition = null;
        // Looks for the first star condition not obtained yet that has a timer; only then does the
        // stopwatch show.
        for (int i = 0; i < mission.starConditionsList.Count; ++i)
        {
            bool starObtained = GameData.Instance.isMissionStarObtained(sessionLevel, i);
            if (!starObtained)
            {
                timerStarCondition = mission.starConditionsList[i].starConditionScript;
                if (timerStarCondition && timerStarCondition.hasTimer())
                {
                    haveTimerMission = true;
                    break;
                }
            }
        }
        // Deactivating here means Update never runs when no open timer condition exists.
        gameObject.SetActive(haveTimerMission);
    }

	void Update()
    {
        // The timer pauses while the player object is inactive and runs on scaled time.
        if (LevelController.Instance.player.activeSelf) // only count while player is alive
        {
            _timeElapsed += Time.deltaTime;
        }
        //convert to minutes, second format
		timerText.text = Utils.timeInSecondsToHMS((int)_timeElapsed, true);
    }

    #region getters/setters
    /// <summary>
    /// public read access for timer mission evaluation
    /// </summary>
    /// <returns></returns>
    public float getTimeElapsed()
    {
        return _timeElapsed;
    }
    #endregion

}
