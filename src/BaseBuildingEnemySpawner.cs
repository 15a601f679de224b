/*
 * Spawns enemies evenly around a ring, each one slightly later than the one before. Whenever no
 * enemy can be picked from the list, or none can be taken from the pool, it counts a failure and
 * reports it to the scene's BaseController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseBuildingEnemySpawner : EnemySpawner
{

    private BaseController BaseControllerObject;
	
	protected override void Start()
    {
        base.Start();
        // Needs a scene object named BaseController, found after base.Start.
        BaseControllerObject = GameObject.Find("BaseController").GetComponent<BaseController>();
	}

    protected override void spawnEnemiesAt(Vector3 origin, List<EnemySpecs> enemiesList, int enemyCount)
    {
		for(int i=0;i<enemyCount;i++){

		    // The angle step is 360/enemyCount. With 4 enemies they sit at 0, 90, 180 and 270
		    // degrees, each spawnRadius from origin.
		    var position = origin + Quaternion.AngleAxis(i * (360f/enemyCount), Vector3.up) * Vector3.forward * spawnRadius;
		    EnemySpecs enemySpecs = getRandomWeightedEnemyFromList(enemiesList);

		    if (enemySpecs != null)
		    {
		        // Each spawn waits 0.25 s more than the previous one: index 3 waits 0.75 s.
		        this.StartCoroutine(spawnEnemyAt(enemySpecs.id, position, i*0.25f));
		    }
		    else
		    {
		        this._failedSpawnCount++;
		        BaseControllerObject.AddCapsuleEnemiesFailedToSpawn(1);
             }
        }
    }

    protected override IEnumerator spawnEnemyAt(EnemyIds enemyId, Vector3 spawnPosition, float delay)
    {
        // Both failure paths are counted the same way, whether no enemy was picked or the pool was
        // empty.
        yield return new WaitForSeconds(delay);
        
        GameObject enemy = EnemyConfig.getFromPool(enemyId);
        if(enemy != null)
        {
            initializeEnemy(enemy, spawnPosition);
        }
        else
        {
            _failedSpawnCount++;
            BaseControllerObject.AddCapsuleEnemiesFailedToSpawn(1);
        }
    }
}
