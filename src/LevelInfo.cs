/*
 * Keeps a registry of ObjectInfo records for game objects that lasts across scenes, and answers
 * spatial and combat queries over it. The first LevelInfo to start becomes the persistent
 * instance, and any later one destroys itself. Objects join through register and leave through
 * remove, and every scene load clears the list. The queries skip inactive objects and widen each
 * distance by the record's colliderRadius. Targeting weighs an attack priority against distance,
 * and it can require a raycast line of sight that ignores three named layers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LevelInfo : MonoBehaviour
{
    /// <summary>
    /// Instance
    /// </summary>
    static LevelInfo instance;

    /// <summary>
    /// Attackable Objects
    /// </summary>
    private List<ObjectInfo> _objs;
    /// <summary>
    /// A mask of every layer except Ignore Raycast, InvisibleCollider and ColliderPlayerOnly. The
    /// line-of-sight raycasts in findClosestPriorityAdjusted use it.
    /// </summary>
    private int _defaultMask;


    /// <summary>
    /// Properties
    /// </summary>
    public static LevelInfo Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        // Unity's bool test on a UnityEngine.Object is false for an object that has been
        // destroyed. So a new LevelInfo can take over if the old one is gone.
        if (!instance)
        {
            instance = this;
            _objs = new List<ObjectInfo>();
            // Sets one bit for each of the three layers. The next line inverts the result so that
            // raycasts hit every other layer.
            _defaultMask = 1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("InvisibleCollider") | 1 << LayerMask.NameToLayer("ColliderPlayerOnly"); ;
            _defaultMask = ~_defaultMask;
            // The object survives scene loads. The registry is emptied in OnLevelFinishedLoading
            // instead of being rebuilt.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        //Tell our 'OnLevelFinishedLoading' function to start listening for a scene change as soon as this script is enabled.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }


    void OnDisable()
    {
        //Tell our 'OnLevelFinishedLoading' function to stop listening for a scene change as soon as this script is disabled. Remember to always have an unsubscription for every delegate you subscribe to!
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }


    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // Guards against a scene load that is reported before Start has created the list.
        if(_objs != null)
        {
            _objs.Clear();
        }
    }

    /// <summary>
    /// Clean up all objects (game over)
    /// </summary>
    public void cleanup()
    {
        // Deactivates each object rather than removing it. The records stay in the list until
        // remove is called or the next scene loads.
        for (int x = 0; x < _objs.Count; x++)
        {
            ObjectInfo o = _objs[x];
            if (o.obj)
            {
                _objs[x].obj.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Check if the player should be in combat mode right now.
    /// </summary>
    public bool isInCombat()
    {
        // Returns true as soon as any record qualifies: a hostile with an attack target within 12
        // units of the player, or a living hostile goblin within 10 units. The live-event check
        // sits inside the loop, so it forces true only when at least one record exists. With an
        // empty list the result is false.
        for (int x = 0; x < _objs.Count; x++)
        {
            ObjectInfo o = _objs[x];
            if (o.attackHandler && o.healthHandler && _objs[x].healthHandler.type == HealthType.TYPE_HOSTILE && _objs[x].attackHandler.getTarget() != null)
            {
                if (Vector3.Distance(_objs[x].obj.transform.position, LevelController.Instance.player.transform.position) < 12)
                {
                    return true;
                }
            }

            if (isGoblinAndIsInCombat(x))
            {
                return true;
            }

            if (GameData.Instance.isLiveEventSession())
            {
                return true;
            }
        }

        return false;
    }


    private bool isGoblinAndIsInCombat(int i)
    {
        // The conditions short-circuit from left to right, so the presence of the health and AI
        // components is checked before their fields are read. The range of 10 is tighter than the
        // 12 used for attackers in isInCombat.
        return _objs[i].healthHandler && _objs[i].aiHandler && !_objs[i].healthHandler.isDead() && _objs[i].healthHandler.type == HealthType.TYPE_HOSTILE && _objs[i].aiHandler.enemyId == EnemyIds.ENEMY_GOBLIN && Vector3.Distance(_objs[i].obj.transform.position, LevelController.Instance.player.transform.position) < 10;
    }


    /// <summary>
    /// Counts active records whose enemyId is not ENEMY_NONE, sorted by the EnemySpecs type. True
    /// counts TANK and ELITE, false counts INFANTRY, and other types count in neither mode. For
    /// example, two active tanks and three infantry give 2 for true and 3 for false.
    /// </summary>
    public int getEnemyCount(bool largeEnemies)
    {
        int count = 0;
        for (int x = 0; x < _objs.Count; x++)
        {
            ObjectInfo o = _objs[x];
            if (o.obj.activeSelf)
            {
                ObjectInfo activeObject = _objs[x];
                if (activeObject.aiHandler)
                {
                    ObjectInfo enemyObject = _objs[x];
                    if (enemyObject.aiHandler.enemyId != EnemyIds.ENEMY_NONE)
                    {
                        //handle enemy counting
                        EnemyType enemyType = ListConfig<EnemySpecs, EnemyIds>.getSpecs(enemyObject.aiHandler.enemyId).type;
                        if (largeEnemies)
                        {
                            if (enemyType == EnemyType.ENEMY_TYPE_TANK || enemyType == EnemyType.ENEMY_TYPE_ELITE)
                            {
                                count++;
                                continue;
                            }
                        }
                        if (!largeEnemies && enemyType == EnemyType.ENEMY_TYPE_INFANTRY)
                        {
                            count++;
                        }
                    }
                }
            }
        }

        return count;
    }


    /// <summary>
    /// Register::Register object health handler
    /// </summary>
    public void register(GameObject obj)
    {
        // A new object gets one record, with its components looked up once. Later calls for the
        // same object only refresh colliderRadius. Because of this, components added afterwards
        // are not picked up, and the list never holds two records for one object.
        int i = indexOfObject(obj);
        if (i == -1)
        {
            ObjectInfo newObj = new ObjectInfo();
            newObj.obj = obj;
            newObj.healthHandler = obj.GetComponent<HealthHandler>();
            newObj.statusEffectHandler = obj.GetComponent<StatusEffectHandler>();
            newObj.objectiveHandler = obj.GetComponent<IObjectiveHandler>();
            newObj.attackTarget = obj.GetComponent<AttackTarget>();
            newObj.attackHandler = obj.GetComponent<AttackHandler>();
            newObj.aiHandler = obj.GetComponent<AIHandler>();
            newObj.colliderRadius = 0.0f;

            Collider collider = obj.GetComponent<Collider>();
            if (collider)
            {
                // Half the width of the world-space bounds along x, so the radius follows the
                // axis-aligned box rather than the collider's shape. It stays 0 when the object
                // has no Collider.
                newObj.colliderRadius = collider.bounds.extents.x;
            }

            _objs.Add(newObj);
        }
        else
        {
            Collider existingCollider = _objs[i].obj.GetComponent<Collider>();
            // The record is copied out, updated and stored back at index i. This makes the change
            // reach the list whether ObjectInfo is a struct or a class.
            ObjectInfo existing = _objs[i];
            existing.colliderRadius = existingCollider.bounds.extents.x;
            _objs[i] = existing;
        }
    }


    /// <summary>
    /// Unregister::Remove object from our lists
    /// </summary>
    public void remove(GameObject obj)
    {
        // Removes the single matching record. Absent objects are ignored.
        int i = indexOfObject(obj);
        if (i != -1)
        {
            _objs.RemoveAt(i);
        }
    }

    /// <summary>
    /// Find the index of a given object
    /// </summary>
    public int indexOfObject(GameObject obj)
    {
        // A linear search using Unity's == on GameObject, which returns -1 when the object is
        // absent. Both register and remove depend on it, so each costs time in proportion to the
        // size of the registry.
        for (int x = 0; x < _objs.Count; x++)
        {
            if (_objs[x].obj == obj)
            {
                return x;
            }
        }

        return -1;
    }

    /// <summary>
    /// GetObjectsInArea::Grab all of our health objects within a 2d area
    /// </summary>
    public List<ObjectInfo> getObjectsInArea(Vector3 position, float radius)
    {
        // Works on the XZ plane and ignores height. An object counts when its centre is closer
        // than radius plus its colliderRadius, and squared values avoid a square root. For
        // example, radius 3 and colliderRadius 0.5 accept a centre 3.4 away, because 11.56 <
        // 12.25.
        Vector2 pos = new Vector2(position.x, position.z);
        Vector2 objectPos = new Vector2(0, 0);
        List<ObjectInfo> objs = new List<ObjectInfo>();

        foreach (ObjectInfo o in _objs)
        {
            if (o.obj.activeSelf == false)
            {
                continue;
            }
            objectPos = new Vector2(o.obj.transform.position.x, o.obj.transform.position.z);
            if ((objectPos - pos).sqrMagnitude < (radius + o.colliderRadius) * (radius + o.colliderRadius))
            {
                objs.Add(o);
            }
        }

        return objs;
    }


    /// <summary>
    /// Keeps active objects with a health handler whose flat XZ direction from startTransform lies
    /// within maxAngle degrees of the flattened forward vector. Vector2.Angle returns 0 to 180, so
    /// maxAngle is a half-angle. The distance test then uses the full 3D squared distance, height
    /// included, against maxDistance plus colliderRadius.
    /// </summary>
    public List<ObjectInfo> GetObjectsInConeWithHealthHandler(Transform startTransform, float maxAngle, float maxDistance)
    {
        List<ObjectInfo> objs = new List<ObjectInfo>();
        Vector2 otherPos;
        for (int i = 0; i < _objs.Count; ++i)
        {
            if (_objs[i].obj.activeSelf == false || !_objs[i].healthHandler)
            {
                continue;
            }

            otherPos = new Vector2(_objs[i].obj.transform.position.x - startTransform.position.x, _objs[i].obj.transform.position.z - startTransform.position.z);

            float angleBetween = Vector2.Angle(otherPos, new Vector2(startTransform.forward.x, startTransform.forward.z));
            if (angleBetween <= maxAngle)
            {
                float distance = (_objs[i].obj.transform.position - startTransform.position).sqrMagnitude;
                if (distance <= (maxDistance + _objs[i].colliderRadius) * (maxDistance + _objs[i].colliderRadius))
                {
                    objs.Add(_objs[i]);
                }
            }
        }

        return objs;
    }

    /// <summary>
    /// FindClosest::Grab the closest health handled based on position
    /// </summary>
    public GameObject findClosestPriorityAdjusted(Vector3 position, HealthType type)
    {
        // Searches with no line-of-sight requirement and no range limit.
        return findClosestPriorityAdjusted(position, false, type, float.MaxValue);
    }
    /// <summary>
    /// Each living, active object of the given type scores defaultPriority (0 without an
    /// AttackTarget) minus its distance to the collider's edge. The highest score wins, and a tie
    /// goes to the strictly closer object. For example, priority 10 at 4 units scores 6 and beats
    /// priority 0 at 1 unit, which scores -1. Objects whose objective handler reports that enemies
    /// do not target them are skipped.
    /// </summary>
    public GameObject findClosestPriorityAdjusted(Vector3 position, bool requireLoS, HealthType type, float maxRange = float.MaxValue)
    {
        GameObject bestTarget = null;
        float shortestDistance = float.MaxValue;
        float highestPriority = float.MinValue;
        RaycastHit hit;
        foreach (ObjectInfo o in _objs)
        {
            if (!o.obj.activeSelf)
            {
                continue;
            }

            if (o.objectiveHandler != null && !o.objectiveHandler.IsTargetedByEnemies())
            {
                continue;
            }

            if (o.healthHandler != null && o.healthHandler.type == type && !o.healthHandler.isDead())
            {
                float priority = o.attackTarget != null ? o.attackTarget.defaultPriority : 0;
                // Subtracting colliderRadius measures to the object's edge. The result is negative
                // when position lies inside that radius.
                float distanceToTarget = Vector3.Distance(o.obj.transform.position, position) - o.colliderRadius;

                priority = priority - distanceToTarget;

                if (priority < highestPriority)
                {
                    continue;
                }

                if (distanceToTarget < maxRange)
                {
                    if (distanceToTarget < shortestDistance || priority > highestPriority)
                    {
                        // The ray runs from position toward the bounds centre, or toward the
                        // transform position if there is no collider. It is limited to maxRange
                        // and filtered by _defaultMask. The candidate is dropped unless the first
                        // thing the ray hits is the object itself, and a ray that hits nothing
                        // also drops it.
                        if (requireLoS)
                        {
                            Vector3 targetPosition = o.obj.transform.position;
                            Collider c = o.obj.GetComponent<Collider>();
                            if (c)
                            {
                                targetPosition = c.bounds.center;
                            }

                            Ray r = new Ray(position, targetPosition - position);
                            if (Physics.Raycast(r, out hit, maxRange, _defaultMask))
                            {
                                if (hit.collider.gameObject != o.obj)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }

                        shortestDistance = distanceToTarget;
                        highestPriority = priority;
                        bestTarget = o.obj;
                    }
                }
            }
        }


        return bestTarget;
    }
}
