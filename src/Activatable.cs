/*
 * Base for components that stay active for a limited time. activate records the start time and an
 * absolute end time, plays an optional sound and takes an optional effect from a pool that Awake
 * prepares. Each Update drains the optional fill image and keeps the effect on this object. Once
 * Time.time passes the end, Update calls the subclass's deactivate.
 */
using UnityEngine;

public abstract class Activatable : MonoBehaviour
{
    public GameObject durationFillBase;
    public UnityEngine.UI.Image durationFill;
    public PoolIds activationEffect = PoolIds.POOLED_UNNASSIGNED;
    public SoundIds activatedSound = SoundIds.SOUND_NONE;
    public bool dropFromOrbit = false;
    public bool resetOnDropComplete = true;

    protected float _startTime = 0f, _endTime = 0f;
    protected GameObject _effect = null;
    private bool _isActivated = false;
    private bool isPoolCreated = false;
    protected GameObject _owner;

    /// <summary>
    /// end is an absolute Time.time value, not a duration; an end of zero or less never triggers
    /// the automatic deactivate in Update.
    /// </summary>
    public virtual void activate(float end)
    {
        _isActivated = true;
        _startTime = Time.time;
        _endTime = end;
        if (activatedSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(activatedSound);
        }
        // The effect is fetched only when Awake has built its pool; without it, activation goes
        // ahead with no effect.
        if (activationEffect != PoolIds.POOLED_UNNASSIGNED && isPoolCreated)
        {
            _effect = ListConfig<PoolSpecs, PoolIds>.getFromPool(activationEffect);
            _effect.transform.position = this.transform.position;
        }
    }

    protected virtual void Awake()
    {
        if (!isPoolCreated && activationEffect != PoolIds.POOLED_UNNASSIGNED)
        {
            PoolSpecs newSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(activationEffect);
            newSpecs.poolSize = newSpecs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(newSpecs);
            isPoolCreated = true;
        }
    }

    protected virtual void Start()
    {
        if (durationFillBase)
        {
            durationFillBase.SetActive(false);
        }
    }

    protected virtual void Update()
    {
        if (durationFill)
        {
            // Remaining fraction of the active period: start 10, end 20 and time 15 give 1 - 5/10
            // = 0.5. After the end the value goes negative and is clamped to 0.
            durationFill.fillAmount = Mathf.Clamp(1 - ((Time.time - _startTime) / (_endTime - _startTime)), 0, 1);
        }

        if (_effect != null && _effect.activeSelf)
        {
            _effect.transform.position = this.transform.position;
        }
        // _isActivated is cleared before deactivate runs, so deactivate is called once per
        // activation.
        if (_endTime > 0 && Time.time > _endTime && _isActivated)
        {
            _isActivated = false;
            deactivate();
        }
        if (durationFillBase)
        {
            durationFillBase.SetActive(_isActivated);
        }
    }
    void onDestroy()
    {
        StopAllCoroutines();
    }

    public abstract void deactivate();
    public abstract Vector3[] getSpawnPosition();

    public virtual void setOwner(GameObject owner)
    {
        this._owner = owner;
    }
}
