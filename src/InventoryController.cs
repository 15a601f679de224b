using UnityEngine;
using UnityEngine.UI;

public class InventoryController : MonoBehaviour
{

    public Text resourceText;
    public float resourceMeter;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

        // Redrawn every frame, so any change to resourceMeter shows on the next frame.
        resourceText.text = "" + resourceMeter;

    }
}
