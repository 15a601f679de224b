/*
 * Holds a random mineral amount between minMinerals and MaxMinerals and shows it on an optional
 * label. CollectMinerals adds that amount to the GameController's InventoryController meter and
 * destroys this object, so Start must have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class Minerals : MonoBehaviour {
    public Text amountTxt;
    public float MineralAmount;
    public float MaxMinerals = 500;
    public float minMinerals = 10;

    private GameObject gamecontroller;

    public void Start() {
        gamecontroller = GameObject.Find("GameController");

        MineralAmount = Random.Range(minMinerals, MaxMinerals);

        if (amountTxt) {
            amountTxt.text = "" + MineralAmount;
        }
    }

    public void CollectMinerals() {

        gamecontroller.GetComponent<InventoryController>().resourceMeter += MineralAmount;

        Destroy(gameObject);
    }
}
