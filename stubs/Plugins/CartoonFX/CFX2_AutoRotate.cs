// Stand-in for Cartoon FX's CFX2_AutoRotate: turns its object by speed (degrees per second on each axis) every frame.
using UnityEngine;

public class CFX2_AutoRotate : MonoBehaviour
{
    public Vector3 speed = new Vector3(0f, 40f, 0f);

    private void Update()
    {
        transform.Rotate(speed * Time.deltaTime);
    }
}
