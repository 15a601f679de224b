// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): an ad fails to load unless AdsStandIn.Fill; a loaded ad plays and closes at once.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api.Mediation
{
    public abstract class MediationExtras
    {
    }
}

namespace GoogleMobileAds.Api
{
    using GoogleMobileAds.Api.Mediation;

    public static class MobileAds
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(string appId)
        {
            IsInitialized = true;
        }
    }

    public class AdRequest
    {
        public List<MediationExtras> MediationExtras { get; } = new List<MediationExtras>();

        public class Builder
        {
            private readonly AdRequest request = new AdRequest();

            public Builder AddMediationExtras(MediationExtras extras)
            {
                request.MediationExtras.Add(extras);
                return this;
            }

            public AdRequest Build() => request;
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    internal static class AdNetwork
    {
        public const string NoFill = "No fill: no ad network is reachable";

        /// <summary>
        /// Raises loaded or failed before LoadAd returns; the real SDK reports load results later,
        /// after a network request.
        /// </summary>
        public static bool Load(object sender, EventHandler<EventArgs> loaded, EventHandler<AdFailedToLoadEventArgs> failed)
        {
            if (AdsStandIn.Fill && MobileAds.IsInitialized)
            {
                loaded?.Invoke(sender, EventArgs.Empty);
                return true;
            }
            failed?.Invoke(sender, new AdFailedToLoadEventArgs { Message = MobileAds.IsInitialized ? NoFill : "MobileAds is not initialized" });
            return false;
        }
    }

    public class InterstitialAd
    {
        private bool loaded, destroyed;

        public InterstitialAd(string adUnitId) { }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            loaded = AdNetwork.Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public bool IsLoaded() => loaded && !destroyed;

        /// <summary>A loaded interstitial plays and is closed; it is used up.</summary>
        public void Show()
        {
            // Only OnAdClosed is raised, with no opening event as the real interstitial gives
            // first.
            if (!IsLoaded()) return;
            loaded = false;
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }
    }

    /// <summary>
    /// There is no Show here, so no rewarded video plays and no reward event is raised.
    /// </summary>
    public class RewardBasedVideoAd
    {
        private bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            loaded = AdNetwork.Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public bool IsLoaded() => loaded;
    }
}
