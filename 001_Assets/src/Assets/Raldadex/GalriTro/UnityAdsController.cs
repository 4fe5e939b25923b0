/*
 * Initializes Unity Ads from the inspector's game id and test flag in Awake. It then answers
 * readiness and shows ads by placement name, which is the enum value as a string. Both Show entry
 * points share one path. An unready placement reports an error at once and returns false.
 * Otherwise the SDK's result callback is routed to OnAdFinished, which raises the error, reward
 * and shown events in that order.
 */
using System;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Assets.Raldadex.GalriTro
{
    // Unity Ads for the mediation: interstitials on the "video" placement, rewarded videos on "rewardedVideo".
    public class UnityAdsController : MonoBehaviour
    {
        public string GameId;
        public bool TestMode;

        public event Action<bool, AdTypes, UnityAdsPlacements> LastAdvertisementShowed;
        public event Action<bool> RewardedVideoCompleted;
        public event Action<AdTypes> UnityErrorOccured;

        private void Awake()
        {
            // GameId and TestMode are read only here, so they must be set before Awake runs.
            Advertisement.Initialize(GameId, TestMode);
        }

        public bool HasInterstitial(UnityAdsPlacements placement)
        {
            return Advertisement.IsReady(placement.ToString());
        }

        public bool HasRewardedVideo(UnityAdsPlacements placement)
        {
            return Advertisement.IsReady(placement.ToString());
        }

        public bool ShowInterstitial(UnityAdsPlacements placement)
        {
            return Show(AdTypes.Interstitials, placement);
        }

        public bool ShowRewardedVideo(UnityAdsPlacements placement)
        {
            return Show(AdTypes.RewardedVideo, placement);
        }

        // Returns whether the ad could be started; its end is reported through the events.
        private bool Show(AdTypes adType, UnityAdsPlacements placement)
        {
            if (!Advertisement.IsReady(placement.ToString()))
            {
                if (UnityErrorOccured != null)
                    UnityErrorOccured(adType);
                return false;
            }

            Advertisement.Show(placement.ToString(), new ShowOptions
            {
                resultCallback = result => OnAdFinished(adType, placement, result)
            });
            return true;
        }

        private void OnAdFinished(AdTypes adType, UnityAdsPlacements placement, ShowResult result)
        {
            // A failed result raises the error event and still reaches LastAdvertisementShowed,
            // with false.
            if (result == ShowResult.Failed && UnityErrorOccured != null)
                UnityErrorOccured(adType);

            // Only rewarded videos report completion, and only Finished counts as true: a skipped
            // video gives false.
            if (adType == AdTypes.RewardedVideo && RewardedVideoCompleted != null)
                RewardedVideoCompleted(result == ShowResult.Finished);

            // A skipped ad counts as shown here, since only Failed gives false.
            if (LastAdvertisementShowed != null)
                LastAdvertisementShowed(result != ShowResult.Failed, adType, placement);
        }
    }
}
