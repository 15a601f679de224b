/*
 * In Awake, picks a robot model and weapon from GameData.Instance.robotTier, loads the model
 * prefab from Resources under the object tagged RobotFriend, and wires it into the ShootingHandler
 * on the same object. Tiers 2 and 3 get four barrels and the laser sound; any other tier gets the
 * level-1 model and two barrels. The first child whose name contains "Head" becomes the rotated
 * transform, and the barrel points are looked up by name under it.
 */
using UnityEngine;

public class RobotLevelupHandler : MonoBehaviour {

    private string pathToRobotModel = "Prefabs/Skills/Friend/";

    private GameObject parentObject;
    private GameObject robotModel;

    private Transform robotHead;


    private string modelName;
    private int nrOfBarrels;

    private ShootingHandler robotShootingHandler;

	// Use this for initialization
	void Awake ()
    {
        robotShootingHandler = GetComponent<ShootingHandler>();
        SpawnRobotModel();
    }

    void SpawnRobotModel()
    {
        parentObject = GameObject.FindGameObjectWithTag("RobotFriend");
        // Tier 3 differs from tier 2 only in its model; the default case leaves attackSound
        // unchanged.
        switch(GameData.Instance.robotTier)
        {
            case 2:
                {
                    modelName = "RobotRoot_Level2";
                    robotShootingHandler.weaponId = WeaponIds.WEAPON_ROBOT_TIER_2_BASIC;
                    robotShootingHandler.attackSound = SoundIds.SOUND_ROBOT_LASER_GUN;

                    nrOfBarrels = 4;

                    break;
                }
            case 3:
                {
					modelName = "RobotRoot_Level3";
					robotShootingHandler.weaponId = WeaponIds.WEAPON_ROBOT_TIER_2_BASIC;
                    robotShootingHandler.attackSound = SoundIds.SOUND_ROBOT_LASER_GUN;

                    nrOfBarrels = 4;
                    break;
                }
            default:
                {
                    modelName = "RobotRoot_Level1";
					robotShootingHandler.weaponId = WeaponIds.WEAPON_ROBOT_TIER_1_BASIC;

					nrOfBarrels = 2;
                    break;

                }
        }

		// Made a child of the tagged object; its local position and rotation are then zeroed so it
		// sits at the parent's origin.
		robotModel = Instantiate(Resources.Load(pathToRobotModel + modelName), Vector3.zero, Quaternion.Euler(Vector3.zero), parentObject.transform) as GameObject;

		robotModel.transform.localPosition = Vector3.zero;
        robotModel.transform.localRotation = Quaternion.Euler(Vector3.zero);

        Transform[] allTransforms = robotModel.gameObject.GetComponentsInChildren<Transform>();
        for (int i = 0; i < allTransforms.Length; i++)
        {

            if(allTransforms[i].gameObject.name.Contains("Head"))
            {
                robotHead = allTransforms[i];
                break;
            } 

        }

        robotShootingHandler.rotatedTransform = robotHead;
        // Array length follows nrOfBarrels; Transform.Find returns null for any barrel name the
        // model lacks.
        robotShootingHandler.bulletSpawns = new Transform[nrOfBarrels];
        robotShootingHandler.bulletSpawns[0] = robotHead.transform.Find("Barrelright");
        robotShootingHandler.bulletSpawns[1] = robotHead.transform.Find("BarrelLeft");
        if (nrOfBarrels > 2)
        {
            robotShootingHandler.bulletSpawns[2] = robotHead.transform.Find("Barrelright_down"); ;
            robotShootingHandler.bulletSpawns[3] = robotHead.transform.Find("BarrelLeft_down"); ;

        }

    }



}
