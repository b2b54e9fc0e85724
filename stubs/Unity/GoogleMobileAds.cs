// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ad network is reached; LoadAd
// loads at once, Show prints what would be shown.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize(), Banner = new AdSize(),
            Leaderboard = new AdSize(), MediumRectangle = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        private readonly string adUnitId;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.adUnitId = adUnitId; }

        // Loading never fails here.
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }

        /// <summary>
        /// Unlike the Google Mobile Ads SDK, which displays a banner once it has loaded, this
        /// requests and shows nothing; only Show prints the banner.
        /// </summary>
        public void LoadAd(AdRequest request) { }
        public void Show() { Debug.Log("[ad] Google banner " + adUnitId + " shown"); }
        public void Destroy() { Debug.Log("[ad] Google banner " + adUnitId + " hidden"); }
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        // Loading never fails and the user never leaves the app here.
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }
        public event EventHandler<EventArgs> OnAdLeavingApplication { add { } remove { } }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() { return loaded; }

        /// <summary>
        /// The SDK raises OnAdClosed only when the user dismisses the ad; here OnAdOpening and
        /// OnAdClosed both fire at once, inside Show.
        /// </summary>
        public void Show()
        {
            Debug.Log("[ad] Google interstitial " + adUnitId + " shown");
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() { loaded = false; }
    }
}
