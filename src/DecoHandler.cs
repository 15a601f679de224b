/*
 * Attaches a seasonal decoration to a character's head bone and, inside a level, a particle effect
 * at the object's root. The decoration type is a single static value, read at Start from a remote
 * resource attribute (default 0) or set with the "deco" console command. Redecorate replaces any
 * earlier instances, looks up the matching Decoration entry and applies its offset, scale and
 * rotation. It then records the head prefab's collider type and bounds and removes that collider.
 * Update waits for the level's player and, once that player is dead, detaches the head decoration
 * and gives it a collider and a Rigidbody so it falls free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DecoHandler : MonoBehaviour
{
    public enum DecoType
    {
        DecoNone = 0,
        DecoHaloween = 1,
        DecoChristmas = 2
    }

    public Transform HeadBone;
    public List<Decoration> Decorations = new List<Decoration>();

    GameObject runtimeHeadDeco;
    GameObject runtimeParticleDeco;
    /// <summary>
    /// Static, so every DecoHandler shares one choice, and a console change is used by any later
    /// Redecorate on any instance.
    /// </summary>
    static DecoType currentType;

    HealthHandler playerHealthHandler;
    Bounds headColliderBounds;
    Type colliderType;

    void Awake()
    {
        ConsoleCommandManager.RegisterConsoleCommand("deco", ChangeDeco, "Change pioneer or robot decoration");
    }

    void ChangeDeco(string str)
    {
        // int.Parse throws on text that is not a number. A number with no matching Decoration
        // entry reaches the error log in Redecorate.
        int type = int.Parse(str);
        currentType = (DecoType)type;
        Redecorate();
    }

    void Start()
    {
        // The default of 0 maps to DecoNone, so nothing is spawned unless the attribute says
        // otherwise.
        currentType = (DecoType)SWRVE.GetResourceAttribute("Player", "Decoration", 0);
        Redecorate();
    }

    void Redecorate()
    {
        // Returns before the destroy step, so in this scene nothing is spawned and existing
        // instances are left untouched.
        if (SceneManager.GetActiveScene().name == "BaseBuilding") return;

        if (runtimeHeadDeco)
            Destroy(runtimeHeadDeco);
        if (runtimeParticleDeco)
            Destroy(runtimeParticleDeco);

        DecoType type = GetCurrentDecorationType();

        if (type != DecoType.DecoNone)
        {
            var data = Decorations.FirstOrDefault(x => x.Type == type);
            if (data != null)
            {
                runtimeHeadDeco = Instantiate(data.HeadDecorationPrefab, HeadBone);

                if (LevelController.Instance != null)
                {
                    runtimeParticleDeco = Instantiate(data.ParticleDecorationPrefab, transform);
                    runtimeParticleDeco.transform.localPosition = Vector3.zero;
                }

                runtimeHeadDeco.transform.localPosition = data.HeadPivotOffset;
                runtimeHeadDeco.transform.localScale = Vector3.one * data.HeadScaleMultiplier;
                // Multiplied onto the prefab's own rotation rather than replacing it.
                runtimeHeadDeco.transform.localRotation *= Quaternion.Euler(data.HeadAdditionalRotation);

                // The collider is removed while the decoration is worn. Its type and bounds are
                // kept so Update can rebuild it after detaching.
                var collider = runtimeHeadDeco.GetComponent<Collider>();

                colliderType = collider.GetType();
                headColliderBounds = collider.bounds;
                Destroy(collider);
            }
            else
                Debug.LogError("No decoration of type " + type + " found!", gameObject);
        }
    }

    DecoType GetCurrentDecorationType()
    {
        return currentType;
    }

    void Update()
    {
        // The HealthHandler lookup repeats each frame until both a level controller and its player
        // exist, and then it is cached.
        if (LevelController.Instance != null && playerHealthHandler == null && LevelController.Instance.player != null)
        {
            playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
        }

        // The parent check makes the drop happen only once, because SetParent(null) leaves the
        // parent null on later frames.
        if (playerHealthHandler != null && playerHealthHandler.isDead() && runtimeHeadDeco != null && runtimeHeadDeco.transform.parent != null)
        {
            runtimeHeadDeco.transform.SetParent(null);
            ((Collider)runtimeHeadDeco.AddComponent(colliderType)).bounds.SetMinMax(headColliderBounds.min, headColliderBounds.max);
            runtimeHeadDeco.AddComponent<Rigidbody>();
        }

    }

    [Serializable]
    public class Decoration
    {
        public DecoType Type;
        public GameObject HeadDecorationPrefab;
        public GameObject ParticleDecorationPrefab;
        public Vector3 HeadPivotOffset;
        public Vector3 HeadAdditionalRotation;
        /// <summary>
        /// Defaults to 1, which keeps the prefab at its own size.
        /// </summary>
        public float HeadScaleMultiplier = 1f;
    }
}
