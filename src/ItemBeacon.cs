/*
 * Runs a timed beacon. A UI fill tracks elapsed time, a line grows upward and thins during the
 * last second, and at expiry a pooled destroy effect plays before the beacon deactivates. init
 * must be called before the first Update, because it sets the timer and the line renderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemBeacon : MonoBehaviour
{
    public Image fill;
    public PoolIds destroyEffect;
    public float DestroyEffectScale = 1.0f;

    private float _time;
    private float _startStamp;
    
    private float _lineHeight;
    private bool isPoolCreated;

    private LineRenderer _lineRenderer;

    void Start()
    {
        if(!isPoolCreated)
        {
            PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(destroyEffect);
            if(!ListConfig<PoolSpecs, PoolIds>.PoolExists(specs))
            {
                // A new pool starts at its configured initial size.
                specs.poolSize = specs.initialPoolSize;
                ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
            }
            isPoolCreated = true;
        }
    }

    void Update()
    {
        fill.fillAmount = (Time.time - _startStamp) / _time;
        
        float spawnTime = 1;
        // In the final second the width falls linearly from 0.1 to 0. For example, with _time 5 at
        // elapsed 4.5: (5 − 4.5) / 1 × 0.1 = 0.05.
        if(Time.time - _startStamp > _time - spawnTime){
            float tempFill = ((_time-(Time.time - _startStamp)) / spawnTime) * 0.1f;
            _lineRenderer.endWidth = _lineRenderer.startWidth = tempFill;
        }
        
        // Waits for Start's pool check before taking an effect. Deactivating the beacon stops
        // further Updates.
        if(Time.time - _startStamp >= _time && isPoolCreated)
        {
            GameObject pfx = ListConfig<PoolSpecs, PoolIds>.getFromPool(destroyEffect);
            pfx.transform.position = this.transform.position;
            pfx.transform.localScale = new Vector3(DestroyEffectScale,DestroyEffectScale,DestroyEffectScale);
            this.gameObject.SetActive(false);
        }

        // Grows at 25 units per second and stops once it reaches 30; the last step can overshoot
        // slightly.
        if(_lineHeight < 30)
        {
            _lineHeight += Time.deltaTime * 25;
            _lineRenderer.SetPosition(1, new Vector3(0, _lineHeight, 0));
        }
    }

    public void init(float time)
    {
        _startStamp = Time.time;
        _time = time;
        
        _lineHeight = 0;
        _lineRenderer = this.GetComponentInChildren<LineRenderer>();
        _lineRenderer.endWidth = _lineRenderer.startWidth = 0.1f;
        _lineRenderer.SetPosition(1, new Vector3(0, 0, 0));
    }
}
