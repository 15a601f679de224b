/*
 * Flies a missile along a curve toward a ground point. setTarget fixes the start point, the flat
 * distance (capped at maxDistance) and a random speed cut. FixedUpdate then places the missile
 * from a progress value that grows by speed per second. The path goes forward, sinks from the
 * start height to zero at progress 1, and bows sideways by an amount that depends on SetNumber.
 * SetNumber must run before setTarget for the side to be chosen from it.
 */
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;

[RequireComponent(typeof(Rigidbody))]
public class MissileLauncher : MovementHandler, IBulletOfGroup
{

    public float maxDistance;
    public float amplitude;

    private Vector3 startPos;
    private Vector3 forwardToTarget;
    private float dist;
    private float time;
    private float number;
    private float sign = 1f;

    public override Vector3 getDirectionVector()
    {
        return Vector3.zero;
    }

    public override bool hasReachedTarget()
    {
        // Holds once progress passes 1, for any positive dist.
        return time * dist > dist;
    }

    public override bool hasTarget()
    {
        return false;
    }

    public override void setTarget(GameObject target)
    {

        if (target!=null)
        {
            setTarget(target.transform.position);
        }
    }

    public override float getTimeToTarget()
    {
        // Progress reaching 1 takes 1/speed seconds, so speed 2 gives 0.5 s.
        return 1/speed;
    }

    public void FixedUpdate()
    {
        move();
    }

    private void move()
    {

        Vector3 direction = new Vector3(time * dist, 0, 0);

        float angle = Quaternion.FromToRotation(direction, new Vector3(forwardToTarget.x, 0, forwardToTarget.z)).eulerAngles.y;

        if (angle > 180)
        {
            angle -= 360;
        }

        float t = Mathf.Log10(1f + time * 9f);

        // The sideways offset is amplitude × floor(number/2) × sin(πt) × sign, zero at both ends.
        // With number 3 and amplitude 2 at t = 0.5, it is 2 to the positive side. Numbers 0 and 1
        // fly straight.
        direction = new Vector3(direction.x,
            -time * startPos.y,
            amplitude * Mathf.Floor(number / 2) * Mathf.Sin(Mathf.PI * t) * sign);

        Vector3 rotated = startPos + Quaternion.AngleAxis(angle, Vector3.up) * direction;

        transform.position = new Vector3(rotated.x, rotated.y, rotated.z);

        time += Time.fixedDeltaTime * speed;
    }

    public override void setTarget(Vector3 target)
    {
        movementVector = target;
        startPos = transform.position;
        forwardToTarget = (target - startPos).normalized;
        dist = Vector2.Distance(new Vector2(target.x,target.z), new Vector2(startPos.x, startPos.z));

        if (dist > maxDistance)
        {
            dist = maxDistance;
        }

        time = 0;
        sign = (number % 2 != 0 ? 1: -1);
        // Speed is multiplied here, not set, so each call lowers it further.
        speed *= Random.Range(0.5f, 1);
    }

    public void SetNumber(int number)
    {
        this.number = number; 
    }
}
