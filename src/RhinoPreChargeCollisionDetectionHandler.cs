/*
 * Raises OnCollisionStayAction on every physics step in which its object stays in contact with
 * level geometry. Level geometry here means an object under a LevelPiece with no HealthHandler,
 * not tagged "Bullet" and not matching the excluded names. Floor-tagged objects are ignored unless
 * their name marks them as a wall piece.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RhinoPreChargeCollisionDetectionHandler : MonoBehaviour
{
    public System.Action OnCollisionStayAction;

    private void Start()
    {
    }

    void Update()
    {

    }

    void OnCollisionStay(Collision other)
    {
        // The excluded names are first compared exactly here and then matched as substrings below,
        // so clones or suffixed copies of these meshes are skipped as well.
        List<string> NotTriggeredObjNames = new List<string>() { "glacialis_plane2_mesh", "glacialis_CornerSmall", "glacialis_CornerSmall(Clone)" };

        HealthHandler healthHandler = other.gameObject.GetComponent<HealthHandler>();

        if (healthHandler == null &&
            other.gameObject.GetComponentInParent<LevelPiece>() != null && 
            !NotTriggeredObjNames.Contains(other.gameObject.name) && 
            !other.gameObject.tag.Equals("Bullet"))
        {
            // A "glacialis_Wallpiece" object passes even if tagged Floor; any other object tagged
            // with "Floor" is ignored.
            if (other.gameObject.name.Contains("glacialis_Wallpiece") ||
                !other.gameObject.tag.Contains("Floor"))
            {
                for (int i = 0; i < NotTriggeredObjNames.Count; i++)
                {
                    if (other.gameObject.name.Contains(NotTriggeredObjNames[i]))
                    {
                        return;
                    }
                }

                if (OnCollisionStayAction != null)
                {
                    OnCollisionStayAction.Invoke();
                }
            }
        }
    }
}
