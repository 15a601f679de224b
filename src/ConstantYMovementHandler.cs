/*
 * Moves along the ground plane like its base handler while gliding the height toward TargetYPos at
 * posApproachSpeed units per second, so vertical motion never comes from the movement direction.
 */
using UnityEngine;

public class ConstantYMovementHandler : LinearMovementHandler
{
  public float TargetYPos = 0.5f;
  public float posApproachSpeed = 1f;

  protected override void FixedUpdate()
  {
    _direction.y = 0f;
    base.FixedUpdate();

    Vector3 position = transform.position;
    // Height stops changing within 0.001 of the target; with speed 1 and a 0.02 s fixed step, each
    // call moves 0.02.
    if (Mathf.Abs(position.y - TargetYPos) > 0.001f)
    {
      float newPosY = transform.position.y;
      if (transform.position.y > TargetYPos)
      {
        newPosY -= posApproachSpeed * Time.fixedDeltaTime;
      }
      else
      {
        newPosY += posApproachSpeed * Time.fixedDeltaTime;
      }
      transform.position = new Vector3(transform.position.x, newPosY, transform.position.z);
    }
  }

  public override void setTarget(Vector3 target)
  {
    movementVector = new Vector3(target.x, 0, target.z);
    _direction = (movementVector.Value - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
    _direction.y = 0f;
  }
}
