/*
 * Cycles an Animation component through clips. It starts the default clip, plays the AI run clip
 * after 5 seconds, the attack clip 3 seconds later, and the idle clip once that attack clip stops,
 * then repeats. _animState holds the step (0 waits for run, 1 for attack, 2 for idle) and _stamp
 * holds the time of the last switch.
 */
using UnityEngine;

public class AnimationRotator : MonoBehaviour {
    Animation _animation;
    AttackHandler _attackHandler;
    AIHandler _aiHandler;

    float _stamp = 0;
    int _animState = 0;

	void Start () {
        _animation = GetComponent<Animation>();
        _attackHandler = GetComponent<AttackHandler>();
        _aiHandler = GetComponent<AIHandler>();

        _animation.Play(_animation.clip.name);
        _stamp = Time.time;
        _animState = 0;
	}
	
	void Update () {
        if (_animState == 0)
        {
            // A missing clip advances the step at once, so the cycle skips it instead of stalling.
            if (_aiHandler.run == null)
            {
                _animState = 1;
            }
            else if (Time.time - _stamp > 5)
            {
                _stamp = Time.time;
                _animation.Play(_aiHandler.run.name);
                _animState = 1;
            }
        }
        else if (_animState == 1)
        {
            if (_attackHandler.attackAnimation == null)
            {
                _animState = 2;
            }
            else if (Time.time - _stamp > 3)
            {
                _stamp = Time.time;
                _animation.Play(_attackHandler.attackAnimation.name);
                _animState = 2;
            }
        }
        else if (_animState == 2)
        {
            if (_aiHandler.idle == null)
            {
                _animState = 0;
            }
            else if (!_animation.isPlaying)
            {
                _stamp = Time.time;
                _animation.Play(_aiHandler.idle.name);
                _animState = 0;
            }
        }
    }
}
