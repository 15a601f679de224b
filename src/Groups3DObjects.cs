/*
 * Holds inspector references to the 3D groups for skills, currencies, chests, horde chests and the
 * shop.
 */
using UnityEngine;

public class Groups3DObjects : MonoBehaviour 
{
    
    public Skills3DPreviewManager Skills;
    public Currency3DHandler Currencies;
    public Chests3DHandler Chests;
    public LiveEventChestSwitchHandler HordeChests;
    public GameObject Shop;
}
