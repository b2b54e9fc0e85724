// Stand-in for the Facebook Audience Network SDK (AudienceNetwork): no ad network is reached; LoadAd
// loads at once, Show prints what would be shown.
using System;
using UnityEngine;

namespace AudienceNetwork
{
    public enum AdSize { BANNER_HEIGHT_50, BANNER_HEIGHT_90, RECTANGLE_HEIGHT_250 }

    public enum AdPosition { TOP, BOTTOM }

    public class AdView : IDisposable
    {
        private readonly string placementId;
        private bool disposed;

        public Action AdViewDidLoad, AdViewWillLogImpression, AdViewDidClick;
        public Action<string> AdViewDidFailWithError;

        public AdView(string placementId, AdSize size) { this.placementId = placementId; }

        public void Register(GameObject gameObject) { }
        public void LoadAd() { AdViewDidLoad?.Invoke(); }
        public void Show(AdPosition position) { Debug.Log("[ad] Facebook banner " + placementId + " shown"); }
        public void Dispose()
        {
            disposed = true;
            Debug.Log("[ad] Facebook banner " + placementId + " hidden");
        }

        public static implicit operator bool(AdView adView) { return adView is not null && !adView.disposed; }
    }

    public class InterstitialAd
    {
        private readonly string placementId;

        public Action InterstitialAdDidLoad, InterstitialAdWillLogImpression, InterstitialAdDidClick, InterstitialAdDidClose;
        public Action<string> InterstitialAdDidFailWithError;

        public InterstitialAd(string placementId) { this.placementId = placementId; }

        public void Register(GameObject gameObject) { }
        public void LoadAd() { InterstitialAdDidLoad?.Invoke(); }

        public void Show()
        {
            Debug.Log("[ad] Facebook interstitial " + placementId + " shown");
            // The close callback fires right after showing, whereas the real SDK raises it only
            // when the user dismisses the ad.
            InterstitialAdDidClose?.Invoke();
        }
    }

    public class NativeAdHandler : MonoBehaviour { }
}

namespace AudienceNetwork.Utility
{
    public static class AdUtility
    {
        public static double convert(double deviceSize) { return deviceSize; }
    }
}
