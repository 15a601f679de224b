/*
 * Places copies of this game object in a ring around a center point, and parents each copy to a
 * given container.
 */
using UnityEngine;

public class CollectibleSpawn : MonoBehaviour
{
    public int minSpawnCount;
    public int maxSpawnCount;

    public float minDistance;

    //Do not set this too far away from possible locations - is not checked
    public float maxDistance;

    void Start()
    {
    }

    public void spawnCollectibles(Transform container, Vector3 center)
    {
        // The integer overload of Random.Range excludes its upper bound, so the +1 lets
        // maxSpawnCount itself be drawn.
        int amount = Random.Range(minSpawnCount, maxSpawnCount + 1);
        float interval = 360f / amount;
        // For example, 4 copies sit 90 degrees apart, and an offset in [0, 90) turns the whole
        // ring.
        float offset = Random.value * interval;

        for (int i = 0; i < amount; i++)
        {
            Vector3 spawnLocation = center + (Quaternion.AngleAxis(interval * i + offset, Vector3.up) * Vector3.forward) * Random.Range(minDistance, maxDistance);
            GameObject go = Instantiate(gameObject, spawnLocation, transform.rotation);
            go.transform.SetParent(container, true);
        }
    }
}
