using UnityEngine;
using UnityEngine.UI;
using System.Collections;


    /// <summary>
    /// to be used as parent class for a display of currency, so that gems, coins and crystals will get their display.
    /// </summary>
    public class CurrencyGameplayHandler : MonoBehaviour
    {
        /// <summary>
        /// Base for currency counters that slide down into view and back up out of it.
        /// </summary>
        public Image counter;
        public Text countText;
        #region Private vars
        private Hashtable _currencyHideArgs;	//hide counter tween arguments
        private Hashtable _currencyShowArgs;	//show counter tween arguments
        /// <summary>
        /// Also used as the delay of the fly-to-counter tween, so the scale-in plays before the
        /// move starts.
        /// </summary>
        protected float _tweenDelay = 0.75f; //tween delay	
        /// <summary>
        /// Vector3.zero means not captured yet, so a real start position of zero is captured again
        /// on each call.
        /// </summary>
        private Vector3 startPos = Vector3.zero;	//keep start pos for shaking animation
        private Vector3 startScale = Vector3.zero;	//keep start scale for shaking animation
        #endregion

        protected void Init()
        {
            //create tween arguments for currencyHide and currencyShow
            var rectTrans = counter.rectTransform;
            // The counter starts 0.55 of its height above the anchor, just out of view; with a
            // height of 100 that is y = 55.
            rectTrans.anchoredPosition = new Vector3(rectTrans.anchoredPosition.x, rectTrans.rect.height * 0.55f, 0);
            _currencyHideArgs = createShowTweenHash(new Vector3(rectTrans.anchoredPosition.x, rectTrans.rect.height * 0.55f, 0));
            // The show target is half the height below the anchor, so with a height of 100 it sits
            // at y = -50.
            _currencyShowArgs = createShowTweenHash(new Vector3(rectTrans.anchoredPosition.x, -rectTrans.rect.height * 0.5f, 0));
        }

        #region creation functions
        /// <summary>
        /// move to menu hash
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="onCompleteRoutine"></param>
        /// <returns></returns>
        protected Hashtable createMoveTweenHash(Vector3 destination, string onCompleteRoutine)
        {
            // oncomplete is a method name that iTween sends to this object after the move.
            return new Hashtable { { "easeType", iTween.EaseType.easeOutSine }, { "position", destination }, { "time", 0.5f }, { "oncomplete", onCompleteRoutine }, { "oncompletetarget", gameObject }, { "delay", _tweenDelay } };
        }

        /// <summary>
        /// hide and show counter hash
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        protected Hashtable createShowTweenHash(Vector3 destination)
        {
            // isrect makes iTween move the anchored position of the RectTransform instead of the
            // world position.
            return new Hashtable { { "easeType", iTween.EaseType.easeOutSine }, { "position", destination }, { "time", 0.5f }, { "movetopath", false }, { "isrect", true }, { "delay", 0.01f } };
        }
        #endregion

        /// <summary>
        /// will hide the currency counter after a delay of 3 seconds
        /// </summary>
        /// <returns></returns>
        protected IEnumerator delayedHideCurrencyCounter()
        {
            // Realtime wait, so the counter still hides while Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(3);
            HideCounter();
        }

        /// <summary>
        /// shows the currency counter
        /// </summary>
        public void ShowCurrencyCounter()
        {
            // Stops a running hide or bounce tween so it does not fight the show tween.
            iTween.Stop(counter.gameObject);
            iTween.MoveTo(counter.gameObject, _currencyShowArgs);
        }

        /// <summary>
        /// hides the currency counter
        /// </summary>
        public void HideCounter()
        {
            if (counter.gameObject != null && _currencyHideArgs != null)
                iTween.MoveTo(counter.gameObject, _currencyHideArgs);            
        }

        public void ShowLackOfCurrency()
        {
            if (startPos == Vector3.zero)
            {
                startPos = countText.transform.position;
            }
            if (startScale == Vector3.zero)
            {
                startScale = countText.gameObject.transform.localScale;
            }
            // An iTween component still present means the shake is playing, so a second request is
            // dropped.
            if (countText.gameObject.GetComponent<iTween>() != null)        // don't play the tween twice at once (e.g. if player clicks buttion twice)
            {
                return;
            }
            // Resetting to the captured values keeps repeated shakes from drifting.
            countText.gameObject.transform.localScale = startScale;
            countText.transform.position = startPos;

            iTween.PunchScale(countText.gameObject, iTween.Hash("name", "PunchScale",
                                                 "amount", new Vector3(1.3f, 1.3f, 1f),
                                                 "time", 1f,
                                                 "delay", 0.1f));
            iTween.PunchPosition(countText.gameObject, iTween.Hash("name", "PunchPos",
                                                 "amount", new Vector3(0f, -1f, 1f),
                                                 "time", 1f,
                                                 "delay", 0.1f));

            countText.color = Color.red;
            // The text turns red at once and goes back to white after 0.7 s over 0.2 s.
            iTween.ColorTo(countText.gameObject, iTween.Hash("name", "Color",
                                       "color", Color.white,
                                       "delay", 0.7f,
                                       "time", 0.2f));
            AudioManager.Instance.playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_NOT_ENOUGH_CURRENCY), false, 1f);
        }
    }
