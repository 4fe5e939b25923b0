/*
 * Wraps the static Chartboost API. The Cache methods request an ad for a location only when none
 * is cached, and the Has methods report readiness. While the component is enabled, the SDK's load
 * failures are forwarded through ChartboostErrorOccured, tagged with the ad type. Subscribing in
 * OnEnable and unsubscribing in OnDisable means a disabled or destroyed component receives no SDK
 * callbacks.
 */
using System;
using Assets.Scripts;
using ChartboostSDK;
using UnityEngine;

namespace Assets.Raldadex.GalriTro
{
    // Chartboost for the mediation: caches ads per location and answers whether one is ready. The game shows its
    // ads through Unity Ads, so the two "shown" events are only there for a Chartboost impression.
    public class ChartBoostController : MonoBehaviour
    {
        public event Action<bool, AdTypes, CBLocation> LastAdvertisementShowed;
        public event Action<bool, int> RewardedVideoCompleted;
        public event Action<AdTypes, CBImpressionError> ChartboostErrorOccured;

        private void OnEnable()
        {
            Chartboost.didFailToLoadInterstitial += DidFailToLoadInterstitial;
            Chartboost.didFailToLoadRewardedVideo += DidFailToLoadRewardedVideo;
        }

        private void OnDisable()
        {
            Chartboost.didFailToLoadInterstitial -= DidFailToLoadInterstitial;
            Chartboost.didFailToLoadRewardedVideo -= DidFailToLoadRewardedVideo;
        }

        public void CacheInterstitial(CBLocation location)
        {
            // Skipping the request when an ad is already cached keeps the SDK from loading the
            // same location twice.
            if (!Chartboost.hasInterstitial(location))
                Chartboost.cacheInterstitial(location);
        }

        public void CacheRewardedVideo(CBLocation location)
        {
            if (!Chartboost.hasRewardedVideo(location))
                Chartboost.cacheRewardedVideo(location);
        }

        public bool HasInterstitial(CBLocation location)
        {
            return Chartboost.hasInterstitial(location);
        }

        public bool HasRewardedVideo(CBLocation location)
        {
            return Chartboost.hasRewardedVideo(location);
        }

        private void DidFailToLoadInterstitial(CBLocation location, CBImpressionError error)
        {
            // The location is dropped, so listeners learn only the ad type and the error.
            if (ChartboostErrorOccured != null)
                ChartboostErrorOccured(AdTypes.Interstitials, error);
        }

        private void DidFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
        {
            if (ChartboostErrorOccured != null)
                ChartboostErrorOccured(AdTypes.RewardedVideo, error);
        }
    }
}
