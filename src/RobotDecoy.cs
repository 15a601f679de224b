/*
 * While enabled, clears the attack target of every hostile that has both attack and health
 * handlers within 15 units of the decoy, once a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RobotDecoy : MonoBehaviour
{
	void OnEnable()
    {
        StartCoroutine(resetAttackers());
    }

    /// <summary>
    /// Repeats every second so hostiles that pick a target again are cleared again. Unity stops
    /// this loop when the object is disabled, and OnEnable starts a new one.
    /// </summary>
    private IEnumerator resetAttackers()
    {
        while (true)
        {
            float radius = 15;
            List<ObjectInfo> objectInArea = LevelInfo.Instance.getObjectsInArea(transform.position, radius);

            for (int i = 0; i < objectInArea.Count; ++i)
            {
                ObjectInfo objectInfo = objectInArea[i];
                if (objectInfo.attackHandler && objectInfo.healthHandler)
                {
                    if (objectInfo.healthHandler.type == HealthType.TYPE_HOSTILE)
                    {
                        objectInArea[i].attackHandler.setTarget(null);
                    }
                }
            }

            yield return new WaitForSeconds(1);
        }
    }
}
