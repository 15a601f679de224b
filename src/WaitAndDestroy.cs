/*
 * Destroys or deactivates its GameObject after WaitTime seconds of unscaled time. The countdown
 * starts each time the component is enabled. Restart begins a new countdown, and
 * DestroyOrDisableNow acts at once.
 */
using System.Collections;
using UnityEngine;

public class WaitAndDestroy : MonoBehaviour
{
    public float WaitTime = 1.0f;
    public bool DisableInsteadOfDestroy = false;

    Coroutine delayedDestroy;

    void OnEnable()
    {
        delayedDestroy = StartCoroutine(delayedDestroyCoroutine());
    }

    public void Restart()
    {
        // Stops the running countdown first, so two coroutines never both act on the object.
        if (delayedDestroy != null)
            StopCoroutine(delayedDestroy);

        delayedDestroy = StartCoroutine(delayedDestroyCoroutine());
    }

    IEnumerator delayedDestroyCoroutine()
    {
        // Uses real time, so setting Time.timeScale to 0 does not hold the countdown back.
        yield return new WaitForSecondsRealtime(WaitTime);
        DestroyOrDisable();
    }

    void DestroyOrDisable()
    {
        if (!DisableInsteadOfDestroy)
            Destroy(this.gameObject);
        else
        {
            // Deactivating the object stops its coroutines. Activating it again calls OnEnable,
            // which starts a new countdown.
            this.gameObject.SetActive(false);

            if (delayedDestroy != null)
                StopCoroutine(delayedDestroy);
        }
    }

    public void DestroyOrDisableNow()
    {
        DestroyOrDisable();
    }
}
