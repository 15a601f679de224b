/*
 * Lowers a beacon to the ground and spawns a ghost there tagged with the beacon's ghost name. It
 * then links the beacon to that ghost. It withdraws the ghost once the return-to-beacon objective
 * is active and the ghost stands on the beacon.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostBeacon : MonoBehaviour
{

    public GameObject trail;
    public float beaconSpeed = 25.0f;

    private bool _spawned;
    private bool _wasBeaconAssigned;
    private GameObject _ghost;
    private string _ghostName;
    private int _ghostLevel;

    void Awake()
    {
        LevelController.increaseMeshBounds(this.gameObject, 2.5f);
    }

	// Use this for initialization
	void Start ()
    {
        _spawned = false;
        _wasBeaconAssigned = false;
        _ghost = null;
    }

	// Update is called once per frame
	void Update ()
    {
        //adjust beacon height
        if(transform.position.y > 0.0f)
        {
            // Drops beaconSpeed units per second. At 25, a beacon starting at y 50 lands in about
            // two seconds.
            transform.position = new Vector3(transform.position.x, transform.position.y - (Time.deltaTime * beaconSpeed), transform.position.z);
        }

        //spawn list of ghosts 
        if(transform.position.y <= 0.0f && !_spawned)
        {
            _spawned = true;
            trail.SetActive(false);
            transform.position = new Vector3(transform.position.x, 0, transform.position.z);
            GhostController.Instance.spawnGhost(_ghostName, transform.position, 0, 0, _ghostName, _ghostLevel);
        }

        // The ghost appears only after its spawn coroutines finish, at least one second later, so
        // the lookup is retried every frame until a ghost with this tag exists.
        if (!_wasBeaconAssigned)
        {
            List<GameObject> ghostList = GhostController.Instance.getSpawnedGhosts(_ghostName);
            if (ghostList.Count > 0)
            {
                _wasBeaconAssigned = true;
                ghostList[0].GetComponent<GhostMovementHandler>().setBeacon(this.gameObject);
                _ghost = ghostList[0];
            }
        }

        if (_ghost && MissionController.Instance.getCurrentObjectiveName() == "OBJECTIVE_RETURN_TO_BEACON")
        {
            float distance = (_ghost.transform.position - transform.position).sqrMagnitude;
            // Both sides are squared, so this is a 0.25 unit radius checked without a square root.
            float minDistance = 0.25f * 0.25f;
            if (distance < minDistance)
            {
                GhostController.Instance.withdrawGhost(_ghostName);
                _ghost = null;
            }
        }
    }

    /// <summary>
    /// Must be called before the beacon reaches y 0, because the name is used as the spawn tag at
    /// landing.
    /// </summary>
    public void setGhostInfo(string ghostName, int ghostLevel)
    {
        _ghostName = ghostName;
        _ghostLevel = ghostLevel;
    }
}
