/*
 * Draws a LineRenderer ring around the object and highlights it while the player or any live ghost
 * stands inside. Start builds the ring points once. Each frame, Update raises the points near the
 * player, switches the active state as someone enters or leaves, and moves the radius toward a
 * shrink target. Activate and deactivate run an iTween value animation that drives line width and
 * color through updateLineRendererAnimation.
 */
using UnityEngine;

public class ObjectiveCircle : MonoBehaviour
{
    public float Radius = 6;
    public bool canBeDeactivated = true;

    /// <summary>
    /// This is both the extra reach beyond Radius for the raise effect and the squared-distance
    /// limit for raising a point.
    /// </summary>
    private float _effectHeight = 2;
    private float _shrinkingSpeed = 5;
    private GameObject _player;
    private HealthHandler _playerHealthHandler;

    private Vector3[] _positions;
    private LineRenderer _lineRenderer;

    private int _numberOfSegments;
    private bool _isShrinking;

    private Color _activeCircleColor = new Color(1f, 1f, 1f, 0.6f);
    /// <summary>
    /// Taken from the LineRenderer's start color in Start, so the inactive look is whatever the
    /// component was set up with.
    /// </summary>
    private Color _inactiveCircleColor;
    private bool _isActive;
    private float _lineAnimationTime = 0.5f;
    /// <summary>
    /// Progress of the highlight, from 0 (inactive) to 1 (active); each new tween starts from this
    /// value, so reversing midway does not jump.
    /// </summary>
    private float _currentLineAnimationValue;
    private float _targetRadius;

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
    }
    protected virtual void Start()
    {
        // Bigger rings get more segments: Radius 6 gives 70 segments and 71 points, and the last
        // point lands on the first to close the loop.
        _numberOfSegments = 10 * Mathf.FloorToInt(Radius) + 10;
        _positions = new Vector3[_numberOfSegments + 1];

        for (int i = 0; i <= _numberOfSegments; i++)
        {
            var angeledAroundVector = transform.forward;
            // Each point rotates transform.forward about world up by its share of 360 degrees, is
            // scaled by Radius and is lifted by 0.25.
            var randomPosition = Quaternion.AngleAxis(360.0f / ((float)_numberOfSegments) * (float)i, Vector3.up) * angeledAroundVector;
            var radVector = randomPosition * Radius;
            var pos = radVector + Vector3.up * 0.25f;
            _positions[i] = pos;
        }
        _lineRenderer.positionCount = _numberOfSegments + 1;
        _lineRenderer.SetPositions(_positions);
        _inactiveCircleColor = _lineRenderer.startColor;
    }

    private bool isPlayerInCircle(float radius)
    {
        if (_player == null) { return false; }

        // Squared distances are compared so that no square root is needed.
        float radiussqr = radius * radius;
        
        // A dead player does not count, but a live ghost inside still does.
        if (!_playerHealthHandler.isDead())
        {
            var posDiff = _player.transform.position - transform.position;
            if (posDiff.sqrMagnitude <= radiussqr)
            {
                return true;
            }
        }

        if (GhostController.Instance)
        {
            var ghosts = GhostController.Instance.getSpawnedGhosts();
            for (int i = 0; i < ghosts.Count; ++i)
            {
                if (!ghosts[i].GetComponent<HealthHandler>().isDead())
                {
                    var posDiff2 = (ghosts[i].transform.position - transform.position);
                    if (posDiff2.sqrMagnitude <= radiussqr)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    protected virtual void Update()
    {
        if (_player == null || _playerHealthHandler == null)
        {
            _player = LevelController.Instance.player;
            if (_player)
            {
                _playerHealthHandler = _player.GetComponent<HealthHandler>();
            }
        }

        if (_lineRenderer.enabled)
        {
            // The raise effect starts Radius + _effectHeight away, before the player is actually
            // inside.
            if (isPlayerInCircle(Radius + _effectHeight))
            {
                for (int i = 0; i <= _numberOfSegments; i++)
                {
                    var pos = new Vector3(_positions[i].x, 0, _positions[i].z);
                    var distanceToPlayer = (transform.position + pos - _player.transform.position).sqrMagnitude;
                    if (distanceToPlayer < _effectHeight)
                    {
                        // Points whose squared distance is under 2 rise by the shortfall: a
                        // squared distance of 0.5 puts y at 0.25 + 1.5 = 1.75.
                        _positions[i].y = 0.25f + (_effectHeight - distanceToPlayer);
                    }
                    else
                    {
                        _positions[i].y = 0.25f;
                    }
                }
                _lineRenderer.SetPositions(_positions);
                transform.rotation = Quaternion.Euler(Vector3.zero);
            }

            if (isPlayerInCircle(Radius))
            {
                if (!_isActive)
                {
                    Activate();
                }
            }
            else
            {
                // Leaving the ring only deactivates it when canBeDeactivated is set; otherwise the
                // ring stays active.
                if (_isActive && canBeDeactivated)
                {
                    deactivate();
                }
            }
        }

        if (_isShrinking)
        {
            // Radius moves toward the target at 5 units per second; the point count set in Start
            // is kept, and only the positions are recomputed.
            if (Radius >= _targetRadius)
            {
                Radius -= _shrinkingSpeed * Time.deltaTime;
                calculateCirclePoints();
                _lineRenderer.SetPositions(_positions);
            }
            // Reaching zero disables both the renderer and this component, which stops Update.
            if (Radius <= 0)
            {
                SetEnableCircle(false);
            }

            if (Radius < _targetRadius)
            {
                Radius += _shrinkingSpeed * Time.deltaTime;
                calculateCirclePoints();
                _lineRenderer.SetPositions(_positions);
            }
        }
    }

    public void SetEnableCircle(bool enable)
    {
        _lineRenderer.enabled = enable;
        enabled = enable;
    }

    private void deactivate()
    {
        _isActive = false;
        // Stopping the running tween first keeps two animations from driving the line at once.
        iTween.Stop(gameObject);
        // iTween calls updateLineRendererAnimation by name on each step, so renaming that method
        // breaks the animation.
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", _currentLineAnimationValue,
            "to", 0.0f,
            "time", _lineAnimationTime,
            "onupdate", "updateLineRendererAnimation"));
    }

    public void ChangeToCanBeDeactivate()
    {
        // A deactivation that was blocked earlier is applied now if nobody is inside.
        canBeDeactivated = true;
        if (_isActive && canBeDeactivated)
        {
            if (!isPlayerInCircle(Radius))
            {
                deactivate();
            }
        }
    }

    public void Activate()
    {
        _isActive = true;
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", _currentLineAnimationValue,
            "to", 1.0f,
            "time", _lineAnimationTime,
            "onupdate", "updateLineRendererAnimation"));
    }

    protected void updateLineRendererAnimation(float value)
    {
        _currentLineAnimationValue = value;
        // A value of 0.5 gives a width of 0.15 and a color halfway between inactive and active.
        _lineRenderer.startWidth = _lineRenderer.endWidth = Mathf.Lerp(0.1f, 0.2f, value);
        _lineRenderer.startColor = _lineRenderer.endColor = Color.Lerp(_inactiveCircleColor, _activeCircleColor, value);
    }

    private void calculateCirclePoints()
    {
        for (int i = 0; i <= _numberOfSegments; i++)
        {
            var angeledAroundVector = transform.forward;
            var randomPosition = Quaternion.AngleAxis(360.0f / ((float)_numberOfSegments) * (float)i, Vector3.up) * angeledAroundVector;
            var radVector = randomPosition * Radius;
            var pos = radVector + Vector3.up * 0.25f;
            _positions[i] = pos;
        }
    }

    public void SetActiveColor(Color activeColor)
    {
        _activeCircleColor = activeColor;
    }

    /// <summary>
    /// With the default target of 0 the ring shrinks until it disables itself.
    /// </summary>
    public void Shrink(float radius = 0.0f)
    {
        _isShrinking = true;
        _targetRadius = radius;
    }

    public bool isActivated()
    {
        return _isActive;
    }
}
