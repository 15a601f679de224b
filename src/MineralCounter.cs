/*
 * Gives each mineral a random count from 50 to 150 and shades it from white toward black as the
 * count falls. It drops its tag once the count reaches zero.
 */
using UnityEngine;
public class MineralCounter : MonoBehaviour
{
    public int mineralType;
    int startCount;

    [HideInInspector]
    public int mineralCount;

    void Start()
    {
        mineralCount = (int)(Random.value * 100 + 50);

        startCount = mineralCount;
    }

    void Update()
    {
        // mineral counter is 0, change material for experiment
        var value = mineralCount / (float)startCount;
        // At the full count value is 1, so the colour is white, and at half the count it is mid
        // grey.
        GetComponent<MeshRenderer>().material.color = new Color(value, value, value);

        if (mineralCount <= 0) {

            gameObject.tag = "Untagged";
        }
    }
}
