using UnityEngine;

    /// <summary>
    /// has functionality for the gems currency in the level. used by two different gameplay scenes,
    /// therefore abstracted from the actual gameplay scenes.
    /// </summary>
    public class GemsGameplayHandler : CurrencyGameplayHandler
    {
        public ParticleSystem CurrencySpentParticles;//particles that are fired when an amount of currency is spent by the player.
        /// <summary>
        /// Value shown right now, which can lag behind the saved amount while the count-down
        /// animation runs.
        /// </summary>
        private int currentDisplayedCurrencyAmount;

        #region public properties
        private int profileCurrencyAmount
        {
            get { return GameData.Instance.getGems(); }
        }
        #endregion

        /// <summary>
        /// Subscribes on each enable and unsubscribes on disable so events never reach a disabled
        /// handler.
        /// </summary>
        protected virtual void OnEnable()
        {
            GameData.Instance.GemsAmountChanged += currencyAmountChanged;
        }

        protected virtual void OnDisable()
        {
            // GameData may already be destroyed on scene unload, so the check avoids a null
            // access.
            if (GameData.Instance) GameData.Instance.GemsAmountChanged -= currencyAmountChanged;
        }


        private void Start()
        {
            Init();

            //display gems
            currentDisplayedCurrencyAmount = profileCurrencyAmount;
            countText.text = profileCurrencyAmount.ToString();
        }

        /// <summary>
        /// called by event to the player pref, so that UI reacts when currency amount in the player pref will be changed.
        /// </summary>
        /// <param name="amount"></param>
        private void currencyAmountChanged(int amount)
        {
            // The text jumps straight to the final amount first; on a decrease the animation below
            // then replays it from the old value.
            countText.text = GameData.Instance.getGems().ToString();
            // Increases only change the text and leave currentDisplayedCurrencyAmount at its old
            // value, so a later decrease animates from that old value.
            if (amount < 0)
            {
                currencyAmountDecreased();
            }
        }

        /// <summary>
        /// called when the amount of currency was decreased.
        /// </summary>
        private void currencyAmountDecreased()
        {
            CurrencySpentParticles.Emit(5);
            // Stops a running count so the new one starts from the amount shown now.
            iTween.Stop(gameObject);
            iTween.ValueTo(gameObject, iTween.Hash("from", currentDisplayedCurrencyAmount, "to", profileCurrencyAmount, "time", 1f, "delay", 0f, "easeType", iTween.EaseType.easeOutCubic, "onupdate", "updateCurrencyAnimation"));
        }

        /// <summary>
        /// number change when gems are spent outside of the level in the menu.
        /// </summary>
        /// <param name="value"></param>
        protected virtual void updateCurrencyAnimation(float value)
        {
            // Casting truncates, so 12.7 shows as 12.
            currentDisplayedCurrencyAmount = (int)value;
            countText.text = currentDisplayedCurrencyAmount.ToString();
        }
    }
