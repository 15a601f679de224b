/*
 * Drives a camera that follows the player from an offset, with an intro-to-game offset transition,
 * a shake that fades with distance, a descent once the player dies, and a pull-back that keeps the
 * view inside a polyline of level limits. Update rebuilds the whole pose each frame from the
 * player position, so values set through the public methods take effect on the next frame.
 * SetCameraGameOffset must be started as a coroutine by the caller. Until it finishes, the forward
 * look-ahead stays at the value captured when it began.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CameraFollow : MonoBehaviour
{
    public float xOffset;
    public float yOffset;
    public float yEndOffset;
    public float zOffset;
    public float forwardOffset;
    public float endRotPerSecond;
    public float endDescendPerSecond;

    public LevelGenerator levelGen;
    public Transform player;
    public GameObject playerObject;

    /// <summary>
    /// Set by SetCameraGameOffset once the transition ends; only then does Update refresh the
    /// look-ahead from the player's facing.
    /// </summary>
    bool isIntroFinished = false;

    float _rotation;

    const float INTRO_OFFSET_Y = 10;
    const float GAME_OFFSET_Y = 17.5f;

    const float INTRO_OFFSET_X = -4f;
    const float GAME_OFFSET_X = -12f;

    /// <summary>
    /// Half-width in world units of the random jitter added to x and z each frame; stopShaking sets
    /// it to zero.
    /// </summary>
    public float shaking;
    /// <summary>
    /// When set, the shake fades with the distance between the player and this point.
    /// </summary>
    Vector3? _shakeOrigin;
    Coroutine _shakeRoutine;
    HealthHandler _playerHealth;
    List<Vector2> _limits;

    /// <summary>
    /// Look-ahead target in x/z taken from the player's forward; _limitedOffset eases toward it or
    /// toward a limit-corrected offset.
    /// </summary>
    Vector3 _wantedOffset = new Vector3(0f, 0f, 0f);
    Vector3 _limitedOffset = Vector3.zero;
    Vector2 _playerLastPos;
    float cameraLimitOffset = 5f;
    bool _lookAtPlayer;
    Vector3 _lookAtPosition;

    float _cameraZoom;

    void Start()
    {
        GetComponent<Camera>().orthographicSize = INTRO_OFFSET_Y;
        GetComponent<Camera>().fieldOfView = 32.5f;
        xOffset = INTRO_OFFSET_X;
        yOffset = INTRO_OFFSET_Y;

        // Requires the player to carry a HealthHandler, which Update reads every frame.
        _playerHealth = player.gameObject.GetComponent<HealthHandler>();
        _rotation = 0;

        if (levelGen != null)
        {
            // Polyline points in x/z; each consecutive pair forms one limit segment.
            _limits = levelGen.getCameraLimits();
        }

        setLookAtPlayer();

    }

    public void shake(float time, float amount, Vector3? shakeOrigin)
    {
        _shakeOrigin = shakeOrigin;
        shaking = amount;
        // Stopping the earlier timer keeps it from zeroing the new shake before the new time runs
        // out.
        if (_shakeRoutine != null)
        {
            StopCoroutine(_shakeRoutine);
        }

        _shakeRoutine = StartCoroutine(stopShaking(time));
    }

    public void shake(float time, float amount)
    {
        shake(time, amount, null);
    }

    public void stopShake(float delay = 0f)
    {
        _shakeRoutine = StartCoroutine(stopShaking(delay));
    }

    IEnumerator stopShaking(float delay)
    {
        // Uses real time, so pausing or slowing Time.timeScale does not stretch the shake.
        yield return new WaitForSecondsRealtime(delay);
        shaking = 0;
    }

    public IEnumerator SetCameraGameOffset()
    {
        yield return new WaitForSecondsRealtime(.5f);

        float time = 0;
        float time2 = 0;
        Vector3 wantedOffset = player.forward * forwardOffset;
        _wantedOffset = wantedOffset;
        // Mathf.Lerp clamps t to 1, so yOffset lands exactly on 17.5 after about 1.25 seconds of
        // scaled time (0.8 per second) and the loop ends; with timeScale at zero it does not
        // advance.
        while (yOffset < GAME_OFFSET_Y)
        {
            xOffset = Mathf.Lerp(INTRO_OFFSET_X, GAME_OFFSET_X, time);
            yOffset = Mathf.Lerp(INTRO_OFFSET_Y, GAME_OFFSET_Y, time2);
            time += .8f * Time.deltaTime;
            time2 += .8f * Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSecondsRealtime(.5f);
        isIntroFinished = true;
    }

    void Update()
    {
        // In position mode the stored position is added to the player's position, so it acts as an
        // offset from the player.
        Vector3 lookAtPosition = (!_lookAtPlayer) ? player.position + _lookAtPosition : player.position;

        if (_playerHealth.isDead())
        {
            forwardOffset = 0;
            // After death the camera sinks toward yEndOffset at twice endDescendPerSecond, and the
            // look-ahead is dropped.
            if (yOffset > yEndOffset)
            {
                yOffset -= Time.deltaTime * endDescendPerSecond * 2;
            }
            _rotation += Time.deltaTime * endRotPerSecond * 2;
        }
        float currentShake = shaking;
        if (_shakeOrigin.HasValue)
        {
            Vector3 vecToPlayer = player.transform.position - _shakeOrigin.Value;
            float distance = vecToPlayer.sqrMagnitude;
            // Squared distance over 625 fades the shake to zero at 25 units; at 15 units, 225/625
            // = 0.36 leaves 64% of the amount.
            currentShake *= Mathf.Max(1 - (distance / 625), 0);
        }
        // Near-paused time removes the shake so a frozen frame does not jitter.
        if (Time.timeScale <= 0.1f)
        {
            currentShake = 0;
        }
        var posX = lookAtPosition.x + xOffset + UnityEngine.Random.Range(-currentShake, currentShake);
        var posZ = lookAtPosition.z + zOffset + UnityEngine.Random.Range(-currentShake, currentShake);

        if (isIntroFinished)
        {
            Vector3 wantedOffset = player.forward * forwardOffset;
            _wantedOffset = wantedOffset;
        }

        Vector2 wantedPos = new Vector2(lookAtPosition.x + _wantedOffset.x, lookAtPosition.z + _wantedOffset.z);
        Vector2 closestLimitPoint = Vector2.zero;
        int usingIndex = -1;
        float oldDist = float.MaxValue;
        Vector2 p3 = new Vector2(lookAtPosition.x, lookAtPosition.z);
        // Segment a joins points a-1 and a, so the loop starts at 1; an empty or one-point list
        // checks nothing.
        for (int a = 1; _limits != null && a < _limits.Count; a++)
        {
            float wantedDist = Vector2.Distance(wantedPos, _limits[a]);

            // Skips segments whose end point lies more than 10 units (INTRO_OFFSET_Y) from the
            // wanted point; the nearest remaining segment becomes the active limit.
            if (wantedDist > INTRO_OFFSET_Y)
            {
                continue;
            }

            Vector3 wantedPosForFloat = new Vector3(wantedPos.x, 0, wantedPos.y);
            Vector3 posA = new Vector3(_limits[a].x, 0, _limits[a].y);
            Vector3 posB = new Vector3(_limits[a - 1].x, 0, _limits[a - 1].y);
            Vector3 closestPointOnLine = ClosestPointOnLine(posA, posB, wantedPosForFloat);
            Vector2 closestPointOn2DLine = new Vector2(closestPointOnLine.x, closestPointOnLine.z);
            float currentDistance = Vector2.Distance(closestPointOn2DLine, wantedPos);

            if (oldDist > currentDistance)
            {
                closestLimitPoint = closestPointOn2DLine;
                oldDist = currentDistance;
                usingIndex = a;
            }
        }

        if (usingIndex != -1)
        {
            // Negative when the player and the wanted point lie on opposite sides of the closest
            // limit point, meaning the look-ahead has crossed the limit.
            float dot = Vector2.Dot(closestLimitPoint - p3, closestLimitPoint - wantedPos);
            Vector2 offset;
            if (dot < 0)
            {
                // Crossed: the offset points back toward the player's side, sized so the result
                // sits cameraLimitOffset inside the limit.
                offset = (wantedPos - closestLimitPoint).normalized * (cameraLimitOffset + oldDist) * -1;
            }
            else
            {
                // Not crossed: with the limit 2 units away, the offset is 3 units long, leaving
                // the point 5 units from the limit.
                offset = (wantedPos - closestLimitPoint).normalized * (cameraLimitOffset - oldDist);
            }
            Vector3 offsetPlus = new Vector3(wantedPos.x + offset.x, _wantedOffset.y, wantedPos.y + offset.y);
            // Applied only if the corrected point lands within cameraLimitOffset of the look-at
            // point and the limit is nearer than that; otherwise _limitedOffset keeps its last
            // value this frame.
            if (Vector3.Distance(offsetPlus, lookAtPosition) < cameraLimitOffset &&
                cameraLimitOffset > oldDist)
            {
                Vector3 offsetFromLimit = new Vector3(offset.x, _wantedOffset.y, offset.y);
                // The step is twice the remaining gap times frame time, an exponential ease: at 60
                // fps about 3.3% of the gap closes per frame.
                _limitedOffset = Vector3.MoveTowards(_limitedOffset, offsetFromLimit,
                    2 * Time.smoothDeltaTime * Vector3.Distance(_limitedOffset, offsetFromLimit));
            }
        }
        else
        {
            _limitedOffset = Vector3.MoveTowards(_limitedOffset, _wantedOffset,
                2 * Time.smoothDeltaTime * Vector3.Distance(_limitedOffset, _wantedOffset));
        }

        _playerLastPos = lookAtPosition.v3To2();
        // Shake moves only the position while the look-at point below leaves it out, so the shake
        // also shows as a jitter in the view direction.
        transform.position = new Vector3(posX + _limitedOffset.x, lookAtPosition.y + yOffset, posZ + _limitedOffset.z);

        Vector3 lookAt = new Vector3(lookAtPosition.x + _limitedOffset.x, lookAtPosition.y, lookAtPosition.z + _limitedOffset.z);
        transform.LookAt(lookAt);
        // Zoom moves the camera along its view direction after aiming, so positive values bring it
        // closer without changing where it looks.
        transform.position += transform.forward * _cameraZoom;
    }

    /// <summary>
    /// Projects the point onto the segment using its distance t along the normalized direction,
    /// clamped to the ends: start (0,0,0), end (10,0,0) and point (4,0,3) give t = 4 and return
    /// (4,0,0); equal ends normalize to zero, so t = 0 and vStart is returned.
    /// </summary>
    public static Vector3 ClosestPointOnLine(Vector3 vStart, Vector3 vEnd, Vector3 vPoint)
    {
        Vector3 vVector1 = vPoint - vStart;
        Vector3 vVector2 = (vEnd - vStart).normalized;

        float d = Vector3.Distance(vStart, vEnd);
        float t = Vector3.Dot(vVector2, vVector1);

        if (t <= 0)
            return vStart;

        if (t >= d)
            return vEnd;

        Vector3 vVector3 = vVector2 * t;

        Vector3 vClosestPoint = vStart + vVector3;

        return vClosestPoint;
    }

    /// <summary>
    /// Performs the same clamped projection in 2D using a 0 to 1 fraction of the segment; a
    /// zero-length segment returns s1.
    /// </summary>
    Vector2 getPointOnSegment(Vector2 s1, Vector2 s2, Vector2 p)
    {
        var sqrLen = (s1 - s2).sqrMagnitude;
        if (sqrLen == 0)
        {
            return s1;
        }

        float dist = Mathf.Max(0, Mathf.Min(1, Vector2.Dot(p - s1, s2 - s1) / sqrLen));
        return s1 + dist * (s2 - s1);
    }

    public void setCameraZoom(float zoom)
    {
        _cameraZoom = zoom;
    }

    public void setLookAtPlayer()
    {
        _lookAtPlayer = true;
    }

    public void setLookAtPosition(Vector3 position)
    {
        _lookAtPlayer = false;
        _lookAtPosition = position;
    }
}
