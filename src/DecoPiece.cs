/*
 * Holds spawn settings for a decoration piece: scale range, weight and child pieces. On start it
 * turns off every collider on itself and its children when its x scale is below minColliderScale.
 */
using UnityEngine;

public class DecoPiece : MonoBehaviour
{
    public float minScale;
    public float maxScale;

    [Tooltip("If scale is set smaller than this, collider is disabled if there is one")]
    public float minColliderScale;

    [Tooltip("The effect of this value depends on the weights of other deco pieces")]
    public float weight;

    [Tooltip("If you add child objects with colliders, this piece should also have a collider. Otherwise we might spawn collectibles in unreachable locations.")]
    public DecoPiece[] childObjects;
    public int maxChildren;
    public int maxChildDepth;
    public float childDistance;

    // Use this for initialization
    void Start()
    {
        float topHeight = 0;
        Collider[] colliders = GetComponentsInChildren<Collider>();
        Vector3 localScale = transform.localScale;
        // Only the x axis of the local scale is compared, so an unevenly scaled piece is judged by
        // its width alone.
        if(localScale.x < minColliderScale && colliders != null)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;

                if (colliders[i].bounds.max.y > topHeight)
                {
                    topHeight = colliders[i].bounds.max.y;
                }
            }
        }
    }
}
