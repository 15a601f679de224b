/*
 * Swaps the weapon of the level's player. Activation equips the weapon named by weaponId,
 * deactivation equips the default player weapon, and both then disable this object.
 */
using UnityEngine;

public class EquipWeapon : Activatable
{
    public WeaponIds weaponId;
    private GameObject target;

    public override Vector3[] getSpawnPosition()
    {
        return new Vector3[] { Vector3.zero };
    }

    private void changeTargetWeapon(WeaponIds id)
    {
        // The player is looked up once and then kept.
        if (target == null)
        {
            target = LevelController.Instance.player;
        }

        ShootingHandler targetShootingHandler = target.GetComponent<ShootingHandler>();

        if (targetShootingHandler)
        {
            targetShootingHandler.equipWeapon(ListConfig<WeaponSpecs, WeaponIds>.getSpecs(id));
        }
        else
        {
            Debug.LogWarning("No ShootingHandler set for " + target);
        }

        // Runs after every swap, whether or not a ShootingHandler was found.
        gameObject.SetActive(false);
    }

    public override void activate(float end)
    {
        base.activate(end);
        changeTargetWeapon(weaponId);
    }

    public override void deactivate()
    {
      changeTargetWeapon(WeaponIds.WEAPON_PLAYER_DEFAULT);
   } 
}
