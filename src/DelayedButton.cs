/*
 * A Button whose click is delayed. OnPointerClick plays the sound and tween at once, and a
 * real-time coroutine calls the base click after pressDelay; further clicks are ignored until that
 * coroutine finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DelayedButton : Button {
    float _sanityCheck;
    Coroutine _coroutineUnderway;
    ButtonSound _buttonSound;
    ButtonTween _buttonTween;
    public float pressDelay = 0.075f;
    
    void Update()
    {
        //sanity check - you'll never get here normally
        if (_coroutineUnderway != null && Time.unscaledTime - _sanityCheck > pressDelay * 5)
        {
            // Drops a pending press that has lasted more than five delays, e.g. 0.375 s for the
            // default 0.075 s.
            StopCoroutine(_coroutineUnderway);
            _coroutineUnderway = null;
        }
    }

    protected override void Start()
    {
        base.Start();
        _buttonSound = GetComponent<ButtonSound>();
        _buttonTween = GetComponent<ButtonTween>();
        // With a ButtonTween the delay becomes tweenTime × 2 × tweenWait, which is 0.15 s with its
        // defaults.
        if (_buttonTween)
        {
            //set the press delay to the button tween time
            pressDelay = _buttonTween.tweenTime * 2 * _buttonTween.tweenWait;
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (_coroutineUnderway == null)
        {
            _sanityCheck = Time.unscaledTime;
            _coroutineUnderway = StartCoroutine(delayedPress(eventData));
            
            if (_buttonSound && interactable)
            {
                _buttonSound.playSound();
            }
            if (_buttonTween && interactable)
            {
                _buttonTween.tweenButton();
            }
            
        }
    }

    IEnumerator delayedPress(PointerEventData eventData)
    {
        yield return new WaitForSecondsRealtime(pressDelay);
        _coroutineUnderway = null;
        base.OnPointerClick(eventData);
    }

    private void OnDisable()
    {
        base.OnDisable();
        // Disabling stops coroutines, so the flag is reset here; otherwise every later click would
        // be ignored.
        _coroutineUnderway = null;
    }
}
