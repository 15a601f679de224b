/*
 * Builds a BossFightConfig for a mission. It picks an enemy type from those on the mission's
 * planet, then one random action container from each group, in order A, B, C. The enemy pick first
 * reseeds Unity's global random generator with the mission number. This makes the enemy and the
 * following container picks repeatable for a given mission and lists, and it also changes the
 * random state for any later caller.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossFightsGenerator", menuName = "Config/Galaxy/BossFightsGenerator")]
[System.Serializable]
public class BossFightsGenerator : ScriptableObject
{

	public List<BossActionContainer> BossActionsGoupA;
	public List<BossActionContainer> BossActionsGoupB;
	public List<BossActionContainer> BossActionsGoupC;


	public BossFightConfig GenerateRandomBossFight(int missionNumber)
	{
		EnemyIds enemyType = getRandomEnemyType(missionNumber);


		var bossFightConfig = (BossFightConfig)CreateInstance(typeof(BossFightConfig));
		bossFightConfig.ActionContainers.Add(getRandomActionContainer(BossActionsGoupA));
		bossFightConfig.ActionContainers.Add(getRandomActionContainer(BossActionsGoupB));
		bossFightConfig.ActionContainers.Add(getRandomActionContainer(BossActionsGoupC));
		bossFightConfig.EnemyType = enemyType;


		return bossFightConfig;
	}


	private BossActionContainer getRandomActionContainer(List<BossActionContainer> bossActions)
	{
		// The integer Random.Range excludes its upper bound, so the index is 0 to Count-1. An
		// empty list gives index 0, and the indexer then throws.
		int number = Random.Range(0, bossActions.Count);
		var actionContainer = bossActions[number];

		return actionContainer;
	}


	private EnemyIds getRandomEnemyType(int missionNumber)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		PlanetIds planetType = campaign.GetPlanetType(missionNumber);

		// зарандомиться с бетой для бос файта
		Random.InitState(missionNumber);

		EnemyIds[] enemyTypeArray = EnemyConfig.getEnemyIdsOnPlanet(planetType);
		int number = Random.Range(0, enemyTypeArray.Length);
		EnemyIds enemyType = enemyTypeArray[number];

		return enemyType;
	}


}
