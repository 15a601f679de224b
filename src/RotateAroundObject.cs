/*
 * Sways the object around its Awake pose. Yaw is set to −maxRotation·sin(time·rotationSpeed),
 * which ignores the starting Y angle but keeps X and Z. World X works out to cachedX +
 * maxTranslation·sin(time·translationSpeed); for example, maxTranslation 2 at sine −1 gives
 * cachedX − 2.
 */
using UnityEngine;

public class RotateAroundObject : MonoBehaviour
{
    public float rotationSpeed;
    public float maxRotation;

    public float translationSpeed;
    public float maxTranslation;


    private Vector3 cachedRot;
    private Vector3 cachedPos;

    void Awake()
    {
        cachedRot = new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
        cachedPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
    }

    void Update()
    {
        transform.rotation = Quaternion.Euler(cachedRot.x, maxRotation * Mathf.Sin(Time.time * rotationSpeed) * -1f, cachedRot.z);
        Vector3 targetPosition = new Vector3(cachedPos.x + maxTranslation, cachedPos.y, cachedPos.z);
        targetPosition.x += ((maxTranslation * Mathf.Sin(Time.time * translationSpeed)) - maxTranslation);
        transform.position = targetPosition;

    }
}
