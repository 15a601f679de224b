/*
 * Builds the player's visible character on Awake: it picks a pioneer model and avatar for the
 * armour tier in GameData, reuses or loads that model under this object, then strips the model's
 * weapon mount and attaches a weapon prefab. Awake runs the three setup steps in a fixed order
 * because each one reads fields the previous one fills. A static flag shared by all instances
 * makes only the first weapon setup use the player's own weapon; later setups use the ghost's
 * weapon until a handler is disabled.
 */
using System.Collections.Generic;
using UnityEngine;


public class PlayerLevelupHandler : MonoBehaviour
{
    private GameObject parentObject;
    private GameObject pioneerModel;
    private Collider pineerHead;
    private string pathToPoneerModel = "Prefabs/Characters/";

    private List<GameObject> listOfAttachedWeapons = new List<GameObject>();
    private Transform weaponHandler;
    private Transform[] listOfGuns;
    private Transform currentMesh;
    private Animator mainAnimator;        //Animator of the main GameObject
    private Avatar currentModelAvatar;   //Avatar of the pioneer for current armour

    private string modelName;             //Name of the currently spawned pioneer character

    public bool HidePioneerModel;         //True if the pioneer model should be hidden on start.

    [Tooltip("Changing the avatar at runtime is not fully supported so we need here references")]
    public Avatar[] AvatarsOfPioneerModel;

    /// <summary>
    /// Shared by all instances: false means the next weapon setup belongs to the player, and true
    /// means it is for a ghost.
    /// </summary>
    private static bool hasPlayerWeapon = false;
    private PlayerShootingHandler playerShootingHandler;

    private void Awake()
    {
        playerShootingHandler = GetComponent<PlayerShootingHandler>();
        SpawnPioneerModel();
        SetWeaponForPioneerModel();
        SetDataForSpawnedModel();

        // Hides the first skinned mesh in the children and deactivates whatever active object
        // named weapon GameObject.Find returns from the scene.
        if (HidePioneerModel == true)
        {
            gameObject.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
            GameObject.Find("weapon").SetActive(false);
        }
    }

    private void OnDisable()
    {
        // Resets the shared flag, so the next handler to set up a weapon takes the player's active
        // weapon again.
        hasPlayerWeapon = false;
    }

    private void SpawnPioneerModel()
    {
        parentObject = this.gameObject;
        mainAnimator = parentObject.GetComponent<Animator>();

        int currentPlayerArmourLevel = GameData.Instance.playerArmourTier;

        // Tiers 2 and 3 pick avatars 1 and 2, and any other tier uses model 1 with avatar 0, so
        // tier 3 needs at least three avatars assigned.
        switch (currentPlayerArmourLevel)
        {
            case 2:
                modelName = "SK_NewPioneer_2";
                currentModelAvatar = AvatarsOfPioneerModel[1];
                break;

            case 3:
                modelName = "SK_NewPioneer_3";
                currentModelAvatar = AvatarsOfPioneerModel[2];
                break;

            default:
                modelName = "SK_NewPioneer_1";
                currentModelAvatar = AvatarsOfPioneerModel[0];
                break;
        }

        Transform model = null;
        // Destroys child pioneer models for other tiers and keeps a matching one; a model renamed
        // by an earlier spawn to modelName plus prefab still contains modelName.
        for(int i = this.transform.childCount-1; i >=0 ; i--)
        {
            Transform temp = this.transform.GetChild(i);
            if (temp.name.Contains("SK_NewPioneer_"))
            {
                if (!temp.name.Contains(modelName))
                {
                    Destroy(temp.gameObject);
                }
                else
                {
                    model = temp;
                }
            }
        }

        if (model && model.name.Contains(modelName))
        {
            pioneerModel = model.gameObject;
        }
        else
        {
            // With no reusable child, loads a path such as
            // Prefabs/Characters/SK_NewPioneer_2prefab from Resources as a child of this object.
            pioneerModel = Instantiate(Resources.Load(pathToPoneerModel + modelName + "prefab"), Vector3.zero, Quaternion.Euler(Vector3.zero), parentObject.transform) as GameObject;
        }

        pioneerModel.transform.localPosition = Vector3.zero;
        pioneerModel.transform.localRotation = Quaternion.Euler(Vector3.zero);
        currentMesh = pioneerModel.gameObject.transform.Find(modelName);

        GetComponent<Animator>().Rebind();
    }

    private void SetWeaponForPioneerModel()
    {
        // The search includes the model root; weaponHandler keeps the first transform whose name
        // contains weapon, and pineerHead takes the collider of a Head-named transform.
        var parentObjectsTransform = pioneerModel.gameObject.GetComponentsInChildren<Transform>();
        for (int i = 0; i < parentObjectsTransform.Length; i++)
        {
            if (weaponHandler == null && parentObjectsTransform[i].gameObject.name.Contains("weapon"))
            {
                weaponHandler = parentObjectsTransform[i];
                // The loop keeps the first "weapon" transform and stops once the Head collider
                // has also been found.
                if (pineerHead != null) break; // after finding a weapon handler, we dont really need the complete pioneer model anymore
            }
            if (parentObjectsTransform[i].gameObject.name.Contains("Head"))
            {
                pineerHead = parentObjectsTransform[i].gameObject.GetComponent<Collider>();
                if (weaponHandler != null && pineerHead != null) break;
            }
        }

        // The list includes the mount itself, and every entry other than weapon and the three
        // barrel points is destroyed. Destroy takes effect at frame end, so the array still holds
        // these entries further down.
        listOfGuns = weaponHandler.gameObject.GetComponentsInChildren<Transform>();

        if (listOfGuns == null)
        {
            Debug.LogError("Pioneer prefab has no attached weapons !");
            return;
        }

        foreach (var weapon in listOfGuns)
        {
            if (weapon.gameObject.name != "barrel_short_distance" && weapon.gameObject.name != "barrel_long_distance" && weapon.gameObject.name != "barrel" && weapon.gameObject.name != "weapon")
            {
                Destroy(weapon.gameObject);
            }
        }

        GameObject objWeapon;
        WeaponSpecs selectedWeapon;
        try
        {
            // The first setup since the flag was reset takes the player's weapon and sets the
            // flag; later setups take the ghost's active weapon.
            if (hasPlayerWeapon == false)
            {
                selectedWeapon = GameData.Instance.getActiveWeapon();
                hasPlayerWeapon = true;
            }
            else //in simulation, playerWeapon gets overridden and do not belong to the player.
            {
                selectedWeapon = GhostController.Instance.getGhostActiveWeapon();
            }
            // Instantiate throws ArgumentException when Resources.Load finds nothing at
            // weaponPrefabPath and returns null, which sends control to the fallback.
            objWeapon = (GameObject)Instantiate(Resources.Load(selectedWeapon.weaponPrefabPath), Vector3.zero, Quaternion.Euler(Vector3.zero));
            setWeaponObjectToPlayer(objWeapon);
        }
        catch (System.ArgumentException e)
        {
            Debug.LogError("Error: Wrong path to the wepon prefab! Assault Rifle is added as default weapon! " + e.Message);
            //we add AssaultRifle and not the Basic_Weapon, because Basic_Weapon doesn't has the Gun component
            objWeapon = Instantiate(Resources.Load("Models/NewPioneer/Weapons/AssaultRifleHandler"), Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
            setWeaponObjectToPlayer(objWeapon);
            // The fallback still reads the player's active weapon, so its range can be passed to
            // the effect handler.
            selectedWeapon = GameData.Instance.getActiveWeapon();
        }


        // barrel_short_distance always becomes the short spawn point. The main spawn is
        // barrel_long_distance when the held gun's name contains Minigun, and barrel otherwise, so
        // heldGun must already be set.
        for (int i = 0; i < listOfGuns.Length; i++)
        {
            if(listOfGuns[i].gameObject.name == "barrel_short_distance")
            {
                playerShootingHandler.bulletSpawnShort = listOfGuns[i].transform;
            }
            else if(listOfGuns[i].gameObject.name == "barrel" && !base.GetComponent<PlayerController>().heldGun.name.Contains("Minigun"))
            {
                playerShootingHandler.bulletSpawn = listOfGuns[i].transform;
            }
            else if(listOfGuns[i].gameObject.name == "barrel_long_distance" && base.GetComponent<PlayerController>().heldGun.name.Contains("Minigun"))
            {
                playerShootingHandler.bulletSpawn = listOfGuns[i].transform;
            }
        }
        
        // Only a weapon prefab with a WeaponEffectHandler gets the selected weapon's range and the
        // shooting handler.
        WeaponEffectHandler weaponEffect = objWeapon.GetComponent<WeaponEffectHandler>();
        if (weaponEffect != null)
        {
            weaponEffect.setRange(selectedWeapon.range);
            weaponEffect.setShootingHandler(playerShootingHandler);
        }
    }


    /// <summary>
    /// This method sets the player weapon and his bulletSpawn to the hands of the player.
    /// </summary>
    /// <param name="_selectedWeaponMesh"></param>
    private void setWeaponObjectToPlayer(GameObject _selectedWeaponMesh)
    {
        // Zero local offset and rotation with unit scale place the weapon exactly on the hand
        // mount, whatever transform its prefab had.
        _selectedWeaponMesh.transform.SetParent(weaponHandler);
        _selectedWeaponMesh.transform.localPosition = Vector3.zero;
        _selectedWeaponMesh.transform.localRotation = Quaternion.Euler(Vector3.zero);
        _selectedWeaponMesh.transform.localScale = new Vector3(1f,1f,1f);
        base.GetComponent<PlayerController>().heldGun = _selectedWeaponMesh;
        base.GetComponent<ShadowHandler>().playerGun = _selectedWeaponMesh;
        playerShootingHandler.setWeaponAnimator(_selectedWeaponMesh.GetComponentInChildren<Animator>());
    }

    private void SetDataForSpawnedModel()
    {
        // Renaming to modelName plus prefab lets the next SpawnPioneerModel recognise and reuse
        // this child.
        pioneerModel.name = modelName + "prefab";
        // The avatar is set before the animator is enabled, so it starts with the bones of the
        // current tier's model.
        mainAnimator.avatar = currentModelAvatar;
        mainAnimator.enabled = true;

        // Assign new pioneer model to shadow handler
        parentObject.GetComponent<ShadowHandler>().Player = currentMesh.gameObject;
        // Assign pioneer head collider as body position for headshots
        parentObject.GetComponent<PlayerHealthHandler>().bodyPosition = pineerHead;
    }

    public GameObject getPioneerModel()
    {
        return pioneerModel;
    }
}
