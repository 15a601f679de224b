/*
 * Debug buttons that alter saved progress, currency, XP and skill tokens, or force the current
 * mission to end; progress changes reload the main menu.
 */
using UnityEngine;

public class DebugCanvasHandler : MonoBehaviour
{
    public PauseScreenHandler pauseScreen;
    
	void Start()
	{
		
	}
    
    public void resetProgress()
    {
        GameData.Instance.resetPlayerProgress();
        TransitionManager.Instance.transitionTo("MainMenu");
    }
    
    public void unlockLevels(int levels)
    {
        // Marks levels as completed up to one past the highest plus the count: highest 4 and
        // levels 3 gives 8.
        GameData.Instance.setCompletedLevels(GameData.Instance.getHighestCompletedLevel() + levels + 1);
        
        TransitionManager.Instance.transitionTo("MainMenu");
    }
    
    public void unlockItems()
    {
        for (int i = 0; i < ListConfig<SkillSpecs, SkillIds>.getSpecsList().Length; i++)
        {
            SkillSpecs specs = ListConfig<SkillSpecs, SkillIds>.getSpecsList()[i];
            if (GameData.Instance.getTokenCount(specs.name) == 0 || specs.id != SkillIds.PLAYER_SKILL_NONE)
                GameData.Instance.addTokens(specs.name, 1);
        }
        // The skill status event is sent once, after all tokens are added.
        GameData.Instance.SendSkillStatusEvent();
    }

    public void addCoins(int value)
    {
        GameData.Instance.addCoins(value, "Debug", true);
    }

    public void levelUp()
    {
        // Adds exactly the XP still needed, so the player reaches the next level.
        GameData.Instance.addXp(GameData.Instance.getRemainingXpToLevelUp());
    }

    public void debugEndGame(bool success)
    {
        // The pause screen is resumed and this canvas hidden before the level controller ends the
        // game.
        pauseScreen.debugResumeGame();
        gameObject.SetActive(false);
        LevelController.Instance.debugEndGame(success);
    }

    public void completeMissions()
    {
        pauseScreen.debugResumeGame();
        gameObject.SetActive(false);
        LevelController.Instance.completeMission();
    }
}
