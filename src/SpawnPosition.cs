/*
 * Marks a scene object as a spawn point of the given SpawnType.
 */
using UnityEngine;

public class SpawnPosition : MonoBehaviour {

    public SpawnType type;

}
