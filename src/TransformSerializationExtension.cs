/*
 * Captures a transform's position, rotation and scale into a plain StoreTransform snapshot and
 * writes a snapshot back, in either local or world space. A snapshot should be loaded with the
 * Load method that matches the Save method that made it, or positions will be read in the wrong
 * space.
 */
using UnityEngine;

public class StoreTransform
{
    public Vector3 position;

    public Quaternion rotation;

    public Vector3 localScale;

    public StoreTransform()
    {
    }

    public StoreTransform(Vector3 position, Quaternion rotation, Vector3 localScale)
    {
        this.position = position;
        this.rotation = rotation;
        this.localScale = localScale;
    }
}

public static class TransformSerializationExtension
{
    public static StoreTransform SaveLocal(this Transform aTransform)
    {
        return new StoreTransform(aTransform.localPosition, aTransform.localRotation, aTransform.localScale);
    }

    public static StoreTransform SaveWorld(this Transform aTransform)
    {
        // World mode stores world position and rotation but still the local scale, so any scale
        // inherited from parents is not captured.
        return new StoreTransform(aTransform.position, aTransform.rotation, aTransform.localScale);
    }

    public static void LoadLocal(this Transform aTransform, StoreTransform aData)
    {
        aTransform.localPosition = aData.position;
        aTransform.localRotation = aData.rotation;
        aTransform.localScale = aData.localScale;
    }

    public static void LoadWorld(this Transform aTransform, StoreTransform aData)
    {
        // Scale is restored as local scale, so under a scaled parent the resulting world size
        // depends on the parent at load time, not at save time.
        aTransform.position = aData.position;
        aTransform.rotation = aData.rotation;
        aTransform.localScale = aData.localScale;
    }
}
