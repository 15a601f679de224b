using UnityEngine;

/// <summary>
/// Aiming at a moving target: where to shoot so that a shot of the given speed meets the target,
/// assuming both keep their velocities.
/// </summary>
public static class ShootInterception
{
    /// <summary>
    /// The point where a shot fired now from shooterPosition at shotSpeed meets the target. With no
    /// way to meet it (the target outruns the shot) the target's current position is returned.
    /// </summary>
    public static Vector3 FirstOrderIntercept(Vector3 shooterPosition, Vector3 shooterVelocity, float shotSpeed, Vector3 targetPosition, Vector3 targetVelocity)
    {
        Vector3 relativeVelocity = targetVelocity - shooterVelocity;
        float t = FirstOrderInterceptTime(shotSpeed, targetPosition - shooterPosition, relativeVelocity);
        return targetPosition + t * relativeVelocity;
    }

    /// <summary>
    /// The earliest time t >= 0 at which |offset + velocity * t| = shotSpeed * t; 0 when there is
    /// none.
    /// </summary>
    public static float FirstOrderInterceptTime(float shotSpeed, Vector3 offset, Vector3 velocity)
    {
        float a = Vector3.Dot(velocity, velocity) - shotSpeed * shotSpeed;
        float b = 2f * Vector3.Dot(offset, velocity);
        float c = Vector3.Dot(offset, offset);

        if (Mathf.Abs(a) < 0.001f)
        {
            // Shot and target equally fast: the equation is linear.
            if (Mathf.Abs(b) < 0.0001f)
                return 0f;
            float tLinear = -c / b;
            return Mathf.Max(tLinear, 0f);
        }

        float discriminant = b * b - 4f * a * c;
        if (discriminant < 0f)
            return 0f;

        float root = Mathf.Sqrt(discriminant);
        float t1 = (-b + root) / (2f * a);
        float t2 = (-b - root) / (2f * a);
        if (t1 > 0f && t2 > 0f)
            return Mathf.Min(t1, t2);
        if (t1 > 0f)
            return t1;
        if (t2 > 0f)
            return t2;
        return 0f;
    }
}
