/*
 * Plays a capsule drop cycle each time the object is enabled. The capsule jumps up, falls to
 * yOffset with cubic easing over dropTime and opens its doors just before landing. It waits
 * stayTime, closes, then rises back and deactivates itself. The _isDropping and _isLeaving flags
 * pick which animation LateUpdate advances, and openCapsule starts the coroutines that chain to
 * the leave phase. Re-enabling restarts the whole cycle through OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HordeCapsuleHandler : MonoBehaviour
{
    public float dropHeight = 20.0f;
    public float dropTime = 0.9f;
    public float stayTime = 3.0f;
    /// <summary>
    /// Resting height of the capsule; the fall ends here and the rise starts here.
    /// </summary>
    public float yOffset;

    public GameObject[] doors;
    public float openDoorAngle = 90.0f;
    /// <summary>
    /// Used directly as the iTween hash key for the rotation axis, e.g. "x".
    /// </summary>
    public string doorsRotationAxisString = "x";

    public ParticleSystem landedParticles;

    private bool _isDropping;
    private bool _isLeaving;
    private bool _isOpen;
    private float _leaveStartTime;

    private float _dropStartTime;

    private Animator _animator;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    void LateUpdate()
    {
        if(_isDropping)
        {
            dropAnimation();
        }
        else if(_isLeaving)
        {
            leaveAnimation();
        }
    }

    private void OnEnable()
    {
        dropCapsule();
    }

    private void dropAnimation()
    {
        if (Time.time < _dropStartTime)
        {
            return;
        }

        float passedTime = Time.time - _dropStartTime;
        float dropProgress = Mathf.Min(passedTime / dropTime, 1.0f);
        Vector3 dropPos = transform.position;
        // Cubic easing starts slow and speeds up, e.g. dropHeight 20, yOffset 0, progress 0.5 → 20
        // × (1 − 0.125) = 17.5.
        dropPos.y = yOffset + dropHeight * (1.0f - (dropProgress * dropProgress * dropProgress));
        transform.position = dropPos;

        // With dropTime 0.9 the doors open at 0.65 s; _isOpen keeps this to one call per drop.
        if (dropTime - passedTime <= 0.25f &&
            _isOpen == false)
        {
            openCapsule();
        }

        if(dropProgress >= 1.0f)
        {
            _isDropping = false;
        }
    }
    private void leaveAnimation()
    {
        if (Time.time < _leaveStartTime)
        {
            return;
        }

        float passedTime = Time.time - _leaveStartTime;
        float dropProgress = Mathf.Min(passedTime / dropTime, 1.0f);
        Vector3 dropPos = transform.position;
        // This mirrors the fall: the capsule rises from yOffset to yOffset + dropHeight over the
        // same dropTime.
        dropPos.y = yOffset + dropHeight * (dropProgress * dropProgress * dropProgress);
        transform.position = dropPos;

        if (dropProgress >= 1.0f)
        {
            _isLeaving = false;
            // Deactivating ends the cycle; the next enable drops the capsule again.
            gameObject.SetActive(false);
        }
    }

    private void openCapsule()
    {
        _isOpen = true;

        if (_animator)
        {
            _animator.SetBool("Close", false);
            _animator.SetBool("isOpen", true);
        }

        for (int i = 0; i < doors.Length; ++i)
        {
            // Closing adds −openDoorAngle on the same axis, so a full cycle leaves the doors at
            // their start rotation.
            iTween.RotateAdd(doors[i], iTween.Hash("time", 1.0f,
                                                "easetype", iTween.EaseType.easeOutBounce,
                                                doorsRotationAxisString, openDoorAngle,
                                                "delay", 0.0f));
        }

        StartCoroutine(showLandedParticles());
        StartCoroutine(closeCapsule());
    }

    IEnumerator showLandedParticles()
    {
        // These waits use real time and ignore timeScale, while the drop and leave motion uses
        // scaled Time.time.
        yield return new WaitForSecondsRealtime(.15f);
        landedParticles.gameObject.SetActive(true);
    }

    IEnumerator closeCapsule()
    {
        yield return new WaitForSecondsRealtime(stayTime);

        if (_animator)
        {
            _animator.SetBool("Close", true);
            _animator.SetBool("isOpen", false);
        }

        // Close doors
        for (int i = 0; i < doors.Length; ++i)
        {
            iTween.RotateAdd(doors[i], iTween.Hash("time", 1.0f,
                                                "easetype", iTween.EaseType.linear,
                                                doorsRotationAxisString, -openDoorAngle,
                                                "delay", 0.0f));
        }

        // The 0.75 s pause lets the one-second door close get under way before the capsule lifts.
        _leaveStartTime = Time.time + 0.75f;
        _isLeaving = true;

        AudioManager.Instance.playSound(SoundIds.SOUND_HORDE_CAPSULE_TAKEOFF);
    }

    private void dropCapsule()
    {
        Vector3 dropPos = transform.position;
        transform.position = new Vector3(dropPos.x, dropHeight, dropPos.z);

        if (_animator)
        {
            _animator.SetBool("Close", true);
            _animator.SetBool("isOpen", false);
        }

        // Hides the previous cycle's landing particles.
        landedParticles.gameObject.SetActive(false);

        _dropStartTime = Time.time;
        _isDropping = true;
        _isLeaving = false;
        _isOpen = false;

        AudioManager.Instance.playSound(SoundIds.SOUND_HORDE_CAPSULE_DROP);
    }
}
