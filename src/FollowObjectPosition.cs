using UnityEngine;

public class FollowObjectPosition : MonoBehaviour
{

    public Transform TargetTransform;

    // Update is called once per frame
    protected virtual void Update()
    {

        // Copies only position, each frame; TargetTransform must be assigned.
        transform.position = TargetTransform.position;

    }
}
