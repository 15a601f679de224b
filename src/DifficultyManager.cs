/*
 * Computes a difficulty value per mission from remotely configured constants, and supplies health
 * and damage curve multipliers that are scaled on boss levels. Start registers the diffChart and
 * diffChartOff console commands, reads the constants, and rereads them whenever the active scene
 * changes. The difficulty value combines a logarithmic growth term with the mission's position
 * inside its chapter, taken from ChapterProgressionCurve. Only the last result is cached, keyed by
 * mission number. diffChart fills an array of these values around a target level and hands it to a
 * freshly added DifficultyDebugDisplay.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

public class DifficultyManager : MonoBehaviour
{
	/// <summary>
	/// Evaluated at 0 for a chapter's first planet and 1 for its last.
	/// </summary>
	public AnimationCurve ChapterProgressionCurve;

	private float damageCurveMultiplier;
	private float healthCurveMultiplier;

	private float[] bossDamageMultipliers;
	private float[] bossHealthMultipliers;

	public float LambdaSmoothingConstant { get; private set; }
	public float LambdaLogarithmBase { get; private set; }
	public float SystemProgressionSmoothingConstant { get; private set; }
	public float PlayerTargetPerformanceMax { get; private set; }
	public float PlayerTargetPerformanceMin { get; private set; }
	public float GoodSectorPerformanceMultiplier { get; private set; }
	public float BadSectorPerformanceMultiplier { get; private set; }

	private float _cachedDifficultyMultiplier;
	private int _cachedBossIndex;

	/// <summary>
	/// Both caches start at -1 so the first request always computes.
	/// </summary>
	private int _cachedDifficultyLevel = -1;
	private int _cachedBossLevelIndex = -1;
	
	protected virtual void Start()
	{
		ConsoleCommandManager.RegisterConsoleCommand("diffChart",
				showDebugDifficultyChart,
				"Shows debug difficulty info chart, a = targetLevel (defaults to current level), b = number of surrounding levels (defaults to 10), call: diffchart [a] [b]");
		ConsoleCommandManager.RegisterConsoleCommand("diffChartOff", hideDebugDifficultyChart, "Hides debug difficulty info chart");

		updateVariables();
		SceneManager.activeSceneChanged += updateVariables;
	}

	private void updateVariables()
	{
		LambdaSmoothingConstant = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "LambdaSmoothingConstant", 20);
		LambdaLogarithmBase = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "LambdaLogarithmBase", 1.8f);
		SystemProgressionSmoothingConstant = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "SystemProgressionSmoothingConstant", 0.5f);

		damageCurveMultiplier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "DamageCurveMultiplier", 1.4f);
		healthCurveMultiplier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "HealthCurveMultiplier", 0.3f);

		// Boss arrays are indexed by boss count. The default of a single 1.0 leaves the multiplier
		// unchanged for every boss.
		bossDamageMultipliers = SWRVE.GetResourceAttributeArray<float>("DifficultyBalance", "BossDamageMultiplier", new float[] { 1.0f });
		bossHealthMultipliers = SWRVE.GetResourceAttributeArray<float>("DifficultyBalance", "BossHealthMultiplier", new float[] { 1.0f });
		PlayerTargetPerformanceMax = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "PlayerTargetPerformanceMax", 0.6f);
		PlayerTargetPerformanceMin = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "PlayerTargetPerformanceMin", 0.2f);

		GoodSectorPerformanceMultiplier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "GoodSectorPerformanceMultiplier", 0.25f);
		BadSectorPerformanceMultiplier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "BadSectorPerformanceMultiplier", 0.25f);
	}

	/// <summary>
	/// Returns the zero-based index of the current boss by counting boss levels from 0 through the
	/// session level, then subtracting one. For example, bosses at 4 and 9 with session level 9
	/// give 1. The count is redone only when the session level changes.
	/// </summary>
	private int getBossIndex()
	{
		int sessionLevel = GameData.Instance.getSessionLevel();
		if(_cachedBossLevelIndex != sessionLevel)
		{
			_cachedBossLevelIndex = sessionLevel;
			_cachedBossIndex = -1;
			for (int i = 0; i <= sessionLevel; i++)
			{
				if (GameData.Instance.isBossLevel(i))
				{
					_cachedBossIndex++;
				}
			}
		}

		return _cachedBossIndex;
	}

	public float GetDamageCurveMultiplier()
	{
		bool isBossLevel = GameData.Instance.isBossLevel();
		if (isBossLevel)
		{
			int bossIndex = getBossIndex();
			// An index beyond the array uses the last entry. For example, [1.0, 1.5] with index 3
			// gives 1.5, turning the default 1.4 into 2.1.
			float bossMultiplier = getClampedValueFromArray(ref bossDamageMultipliers, bossIndex);
			return damageCurveMultiplier * bossMultiplier;
		}

		return damageCurveMultiplier;
	}

	public float GetHealthCurveMultiplier()
	{
		bool isBossLevel = GameData.Instance.isBossLevel();
		if (isBossLevel)
		{
			int bossIndex = getBossIndex();
			float bossMultiplier = getClampedValueFromArray(ref bossHealthMultipliers, bossIndex);
			return healthCurveMultiplier * bossMultiplier;
		}

		return healthCurveMultiplier;
	}

	private T getClampedValueFromArray<T>(ref T[] array, int index)
	{
		// An empty array returns default(T), which is 0 for float and so zeroes the boss
		// multiplier. Indexes of 0 or less, including -1, return the first entry.
		if (array.Length == 0)
		{
			return default(T);
		}

		if (index <= 0)
		{
			return array[0];
		}

		if (index < array.Length)
		{
			return array[index];
		}

		return array[array.Length - 1];
	}

	/// <summary>
	/// Matches the activeSceneChanged signature so the parameterless reload can be subscribed.
	/// </summary>
	private void updateVariables(Scene a, Scene b)
	{
		updateVariables();
	}

	private void showDebugDifficultyChart(string args)
	{
		// A missing or non-numeric argument leaves 0, which falls back to the defaults below. For
		// example, "20" charts target 20 with 10 levels on each side.
		string[] splitted = args.Split(' ');
		int numberOfLevels = 0, targetLevel = 0;
		if (splitted.Length > 0)
			int.TryParse(splitted[0], out targetLevel);
		if (splitted.Length > 1)
			int.TryParse(splitted[1], out numberOfLevels);

		if(numberOfLevels == 0)
		{
			numberOfLevels = 10;
		}

		if(targetLevel == 0)
		{
			targetLevel = GameData.Instance.getSessionLevel() + 1; // +1 because session level is 0 for the first level and so on
		}

		DifficultyDebugDisplay difficultyDebugDisplay = gameObject.GetComponent<DifficultyDebugDisplay>();
		
		if (difficultyDebugDisplay != null)
			Destroy(difficultyDebugDisplay);		// Makes new instance

		difficultyDebugDisplay = gameObject.AddComponent<DifficultyDebugDisplay>();

		int startingLevel = Math.Max(targetLevel - numberOfLevels, 1);
		// The target is always included, and the lower side is clipped at level 1. Target 20 with
		// 10 levels gives start 10 and length 21, covering levels 10 to 30. Target 3 gives start 1
		// and length 13, covering levels 1 to 13.
		int length = 1 + numberOfLevels + Math.Min(numberOfLevels, targetLevel - 1);
		float[] difficultyCurve = new float[length];

		for (int i = startingLevel; i < difficultyCurve.Length + startingLevel; i++)
		{
			// Each call replaces the one-entry cache, so after this loop the cached mission is the
			// last charted level.
			difficultyCurve[i - startingLevel] = getDifficultyCurveValue(i);
		}

		difficultyDebugDisplay.SetDifficultyCurve(difficultyCurve, startingLevel, targetLevel);
	}

	private void hideDebugDifficultyChart()
	{
		DifficultyDebugDisplay difficultyDebugDisplay = gameObject.GetComponent<DifficultyDebugDisplay>();
		if(difficultyDebugDisplay != null)
			Destroy(difficultyDebugDisplay);
	}
	
	public float getDifficultyCurveValue(int missionNumber)
	{
		if (_cachedDifficultyLevel != missionNumber)
		{
			// lets call this function and cache it
			_cachedDifficultyMultiplier = calculateDifficultyCurve(missionNumber);
			_cachedDifficultyLevel = missionNumber;
		}
		return _cachedDifficultyMultiplier;
	}

	private float calculateDifficultyCurve(int missionNumber)
	{
		float lambda = getLambdaFunctionValue(missionNumber);
		float chapterProgression = getChapterProgressionCurveValue(missionNumber);

		// Together these equal lambda * (1 + s * (p - 0.5)). With s at 0.5, chapter progression 0
		// gives 0.75 lambda and 1 gives 1.25 lambda.
		float lambdaResult = lambda * (1 - SystemProgressionSmoothingConstant / 2);
		float chapterProgressionResult = chapterProgression * lambda * SystemProgressionSmoothingConstant;
		float result = lambdaResult + chapterProgressionResult;

		return result;
	}

	private float getChapterProgressionCurveValue(int missionNumber)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();

		int missionsCount = campaign.GetMissionChapterPlanetsCount(missionNumber);
		int currentChapterNumber = campaign.GetMissionChapterNumber(missionNumber);
		int firstPlanetNumber = campaign.GetChapterFirstPlanetNumber(currentChapterNumber);

		int missionRelativeNumber = missionNumber - firstPlanetNumber;
		// Maps the mission's place in its chapter onto 0 to 1. For example, 5 planets with
		// relative number 2 gives 1/4 * 2 = 0.5.
		float relativeCurveTime = 1.0f / (missionsCount - 1) * missionRelativeNumber;

		float result = ChapterProgressionCurve.Evaluate(relativeCurveTime);

		return result;
	}

	private float getLambdaFunctionValue(float missionNumber)
	{
		// Zero at mission 1 and grows logarithmically. With the defaults of 20 and 1.8, mission 11
		// gives log base 1.8 of 31/21, about 0.66.
		float result = Mathf.Log(missionNumber + LambdaSmoothingConstant, LambdaLogarithmBase)
									 - Mathf.Log(1 + LambdaSmoothingConstant, LambdaLogarithmBase);
		return result;
	}
}
