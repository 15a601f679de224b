/*
 * Extension helpers that walk a transform hierarchy depth-first, either giving an object and all
 * of its descendants one layer, or searching for a descendant by name.
 */
using UnityEngine;

public static class GameObjectExtension
{
    public static void SetLayerRecursively(this GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform t in obj.transform)
            t.gameObject.SetLayerRecursively(layer);
    }

    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        // Checks direct children first, so a matching child wins over a deeper match; only then
        // recurses into each child in order, returning null when nothing in the subtree matches.
        Transform result = aParent.Find(aName);
        if (result != null)
            return result;

        foreach (Transform child in aParent)
        {
            result = child.FindDeepChild(aName);
            if (result != null)
                return result;
        }

        return null;
    }
}
