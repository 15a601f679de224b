/*
 * Moves an object on a grid of one-unit cells when arrow keys are released: up and down step one
 * cell along the object's own forward axis, and left and right turn it 90 degrees about Y. A step
 * is taken only when a sphere of radius 0.1 at the destination cell touches no collider.
 */
using UnityEngine;

public class AvatarMovement : MonoBehaviour
{
    private int cellSize = 1;
   
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
 
        if (Input.GetKeyUp("up"))
        {
            MoveForward();
     
        }
        if (Input.GetKeyUp("down"))
        {
            MoveBackward();
        }
        if (Input.GetKeyUp("left"))
        {
            RotateLeft();
        }
        if (Input.GetKeyUp("right"))
        {
            RotateRight();
        }

    }

    void MoveForward()
    {
        // The destination is computed in world space from the local forward, so it matches where
        // the local-space Translate below ends up.
        Vector3 newPosition = this.transform.position + ((this.transform.TransformDirection(Vector3.forward)) * cellSize);

        Collider[] hitColliders = Physics.OverlapSphere(newPosition, 0.1f);
        if (hitColliders.Length == 0 )
        {
            this.transform.Translate(Vector3.forward * cellSize);
        }
   

    }

    void MoveBackward()
    {
        // The same check as MoveForward with the step negated, so the object backs up one cell
        // without turning.
        Vector3 newPosition = this.transform.position + ((this.transform.TransformDirection(Vector3.forward)) * -cellSize);

        Collider[] hitColliders = Physics.OverlapSphere(newPosition, 0.1f);
        if (hitColliders.Length == 0)
        {
            this.transform.Translate(Vector3.forward * -cellSize);
        }

    }

    void RotateLeft()
    {

        this.transform.Rotate(0, -90, 0);
    }

    void RotateRight()
    {

        this.transform.Rotate(0, 90, 0);
    }
}
