/*
 * Runs an enemy that flees instead of fighting. While the player is within distance, it keeps
 * choosing a point on the terrain around the player's facing and moves there. It drops
 * collectibles on a repeating timer, and when timeToEscape is positive it counts down a UI fill
 * and deactivates itself when the time runs out. Start must run before Update, because it sets the
 * squared range, the timer and the player reference that Update and the search coroutine read.
 * kill records the goblin as killed with the experience given through SetExp, then destroys it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.AI;

/// <summary>
/// Handler for all things AI
/// </summary>
public class GoblinAI : AIHandler {

    [Header("Escape Attr"), Tooltip("-1 if you don't want him to run away")]
    public float timeToEscape = 60;
    public Image timerFill;
    public bool showTimer;
    public GameObject escapeEffect;

    [Header("Drop Attr")]
    public int maxCollectibleToDrop = 10;
    public float delayToDrop = 3;
    public float dropRepeatRate = 1;
   
    [Header("Movement Attr"), Tooltip("Must be greater than min distance in movementHandler")]
    public int distance = 15;

    private int _droppedCollectibles;
    private float _timeToEscapeLeft;
    private bool _escaped;
    private bool lastMoveEnd = true;
    private CollectibleSource _collectibleSource;
    private GameObject _player;
    private float _minSqrDistance;
    private float _findDestinationNextTime;
    private int experience;

    /// <summary>
    /// The setter keeps the timer image in step: fillAmount is remaining time over timeToEscape, so
    /// 45 of 60 seconds left gives 0.75. It writes to timerFill even when showTimer leaves the
    /// image hidden.
    /// </summary>
    private float _TimeToEscapeLeft {
        get {
            return _timeToEscapeLeft;
        }

        set {
            _timeToEscapeLeft = value;
            timerFill.fillAmount = _timeToEscapeLeft / timeToEscape;
        }
    }

    protected override void Start() {
        base.Start();
        _collectibleSource = GetComponent<CollectibleSource>();
        // Squared once so distances can be compared with sqrMagnitude without a square root; a
        // distance of 15 gives 225.
        _minSqrDistance = distance * distance;

        checkTimerVisibility();
        _TimeToEscapeLeft = timeToEscape;
        // spawnCoin is invoked by name every dropRepeatRate seconds, starting after delayToDrop;
        // escape cancels it by the same name.
        InvokeRepeating("spawnCoin", delayToDrop, dropRepeatRate);

        _player = LevelController.Instance.player;
    }

    private void checkTimerVisibility() {
        if (showTimer) timerFill.transform.parent.gameObject.SetActive(true);
    }

    protected override void Update() {
        base.Update();

        // A non-positive timeToEscape turns off both the countdown and escaping. Otherwise the
        // timer ticks down by frame time, and escape runs once it reaches zero.
        if (timeToEscape > 0) {
            if (!_escaped && _TimeToEscapeLeft <= 0) {
                escape();
            } else _TimeToEscapeLeft -= Time.deltaTime;
        }

        findRoute();
    }

    private void findRoute() {
        // Searches at most every 0.2 seconds, and never while a getDestination coroutine is
        // running, because lastMoveEnd stays false for the coroutine's whole run.
        if (lastMoveEnd && (Time.time >= _findDestinationNextTime)) {
            _findDestinationNextTime = Time.time + 0.20f;
            if (getDistanceToPlayer() < _minSqrDistance && gameObject.activeSelf) StartCoroutine(getDestination());
        }
    }

    private IEnumerator getDestination() {
        lastMoveEnd = false;
        // Fallback destination 1000 units along the player's facing, used when no direction finds
        // terrain.
        Vector3 target = transform.position + _player.transform.forward * 1000;

        bool destinationFound = false;
        int planeLayer = LayerMask.NameToLayer("TerrainPlane");
        float sphereCastRadius = 4;
        // Vector3.Angle returns 0 to 180, and Mathf.Sign of that is 1, so the search angle steps
        // in the positive direction.
        float sign = Mathf.Sign(Vector3.Angle(_player.transform.forward, transform.position - _player.transform.position));
        float angle = 0;

        // Tries 12 directions 30 degrees apart, starting at the player's facing. In each direction
        // it casts from 100 units out inward in steps of 8 (100, 92, ... 4) and keeps the farthest
        // point whose downward sphere cast from 20 units up hits the TerrainPlane layer first.
        for (int i = 0; i < 12; ++i) {
            float castRange = 100;
            while (castRange >= 0) {
                Vector3 dir = transform.position + Quaternion.AngleAxis(angle, Vector3.up) * _player.transform.forward * castRange;
                Debug.DrawLine(transform.position, dir, Color.yellow, 0.2f);
                RaycastHit hit;
                if (Physics.SphereCast(dir + Vector3.up * 20, sphereCastRadius, Vector3.down, out hit)) {
                    if (hit.collider.gameObject.layer == planeLayer) {
                        Debug.DrawLine(transform.position, dir, Color.cyan, 0.2f);
                        target = dir;
                        destinationFound = true;
                        break;
                    }
                }
                castRange -= sphereCastRadius * 2;
            }
            if (destinationFound) break;
            // Waits a frame between directions to spread the casts over time; once a hit is found
            // the loop breaks without waiting.
            yield return new WaitForEndOfFrame();
            angle += (360 / 12) * sign;
        }

        // Runs even when nothing was found, which sends the goblin to the fallback point;
        // resetting lastMoveEnd lets findRoute search again.
        _movementHandler.setTarget(target);
        lastMoveEnd = true;
    }

    protected override void findTarget() {
        // While the player is inside the flee range, findRoute picks destinations; the base target
        // logic runs only outside it.
        if (getDistanceToPlayer() < _minSqrDistance) return;
        lastMoveEnd = true;
        base.findTarget();
    }

    private float getDistanceToPlayer() {
        return (_player.transform.position - transform.position).sqrMagnitude;
    }

    /// <summary>
    /// Empty override, so nothing from AIHandler's attackedBy runs for this class.
    /// </summary>
    protected override void attackedBy(GameObject attacker) { }

    protected override void kill() {
        base.kill();
        GameData.Instance.setGoblinStatus("killed");
        GameData.Instance.recordGoblinKill(experience);
        Destroy(gameObject);
    }

    protected void escape() {
        CancelInvoke("spawnCoin");
        _escaped = true;
        effect();
        // Deactivating the object stops its Update calls, and with them the countdown and route
        // search.
        gameObject.SetActive(false);
    }

    private void effect() {
        GameObject smokeParticle = Instantiate(escapeEffect);
        smokeParticle.transform.position = transform.position;
    }

    protected void spawnCoin() {
        // The check uses <=, so up to maxCollectibleToDrop + 1 collectibles drop, for example 11
        // with the default of 10.
        if (_droppedCollectibles <= maxCollectibleToDrop)
        {
            _droppedCollectibles++;
            // Passes the player's parent transform and a point one unit above the goblin.
            _collectibleSource.spawnOneCollectible(_player.transform.parent, transform.position + Vector3.up);
        }
    }

    public void SetExp(int exp)
    {
        this.experience = exp;
    }
}
