/*
 * Decides whether an ad may be shown, shows ads through the Unity Ads controller, and passes
 * start, finish and reward outcomes to subscribers through its own events. While enabled it
 * listens to authentication, level and ad-controller events, and it stops listening when disabled.
 * InitializeAdController must run before the requirement checks, because they read GalriTroUser
 * and GalriTroRequirements. A failed Chartboost show is retried through Unity Ads with the stored
 * LastAdSource. Each finished ad hides the shared blocking background a quarter second later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ChartboostSDK;
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using Assets.Scripts.Game.Controllers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Raldadex.GalriTro
{
    public class GalriTroController : MonoBehaviour
    {
        public ChartBoostController ChartBoostController;
        public UnityAdsController UnityAdsController;

        /// <summary>
        /// Cached from the singleton in Awake, so any method that runs before Awake would find it
        /// null; every UI, user-data and tutorial lookup here goes through it.
        /// </summary>
        private PouSmash _pouSmash;

        //Ad Stuff
        private int _checkOfferFrequency;
        private int _interstitialTriedCount;
        private int _rewardedVideoTriedCount;

        private const int _interstitialTotalTryCount = 3;
        private const int _rewardedVideoTotalTryCount = 3;

        #region Properties

        public GalriTroUser GalriTroUser { get; set; }
        public GalriTroRequirements GalriTroRequirements { get; set; }
        /// <summary>
        /// Each ShowAd call stores its source here, so the Chartboost failure handler can retry
        /// with the source of the ad that failed.
        /// </summary>
        [HideInInspector] public AdSource LastAdSource { get; set; }

        #endregion

        #region AdStuff

        /// <summary>
        /// Raised once per ShowAd attempt; the bool is false when no ad was ready, otherwise it is
        /// the show call's own result.
        /// </summary>
        public event Action<AdTypes, bool, MediationTypes> AdStarted;
        public event Action<AdTypes, bool, MediationTypes> AdFinished;
        /// <summary>
        /// Carries only a success flag and the network; the reward amount itself is not passed on.
        /// </summary>
        public event Action<bool, MediationTypes> VirtualCurrencyTaken;

        #endregion

        private void Awake ()
        {
            _pouSmash = PouSmash.Instance;
        }

        private void Start () {}

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the static PouSmash and
        /// LevelController events from calling a disabled component. Both controller fields must be
        /// set before this runs, or RegisterEvents throws.
        /// </summary>
        private void OnEnable ()
        {
            RegisterEvents();
        }

        private void OnDisable ()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Sets both try counters to their maximum of 3 and replaces the user and requirements with
        /// new objects, so calling it again resets the session's level count to whatever a new
        /// GalriTroUser starts with.
        /// </summary>
        public void InitializeAdController(int minLevelRequirement, int levelFrequency, int checkOfferFrequency)
        {
            _interstitialTriedCount = _interstitialTotalTryCount;
            _rewardedVideoTriedCount = _rewardedVideoTotalTryCount;
            _checkOfferFrequency = checkOfferFrequency;
            GalriTroUser = new GalriTroUser();
            GalriTroRequirements = new GalriTroRequirements(minLevelRequirement, levelFrequency);
        }

        #region Events
        private void RegisterEvents()
        {
            //LoggedIn
            PouSmash.AuthenticationCompleted += AuthenticationCompleted;
            //Level Events
            LevelController.LevelStarted += LevelController_LevelStarted;
            LevelController.LevelCompleted += LevelController_LevelCompleted;
            //Survival Events
            LevelController.SurvivalStarted += LevelController_SurvivalStarted;
            LevelController.SurvivalCompleted += LevelController_SurvivalCompleted;
            //ChartBoost Ad Events
            ChartBoostController.LastAdvertisementShowed += CBController_LastAdvertisementShowed;
            ChartBoostController.RewardedVideoCompleted += CBController_RewardedVideoCompleted;
            
            UnityAdsController.LastAdvertisementShowed += UnityAdsController_LastAdvertisementShowed;
            UnityAdsController.RewardedVideoCompleted += UnityAdsController_RewardedVideoCompleted;
        }

        private void UnregisterEvents()
        {
            //LoggedIn
            PouSmash.AuthenticationCompleted -= AuthenticationCompleted;
            //Level Events
            LevelController.LevelStarted -= LevelController_LevelStarted;
            LevelController.LevelCompleted -= LevelController_LevelCompleted;
            //Survival Events
            LevelController.SurvivalStarted -= LevelController_SurvivalStarted;
            LevelController.SurvivalCompleted -= LevelController_SurvivalCompleted;
            //ChartBoost Ad Events
            ChartBoostController.LastAdvertisementShowed -= CBController_LastAdvertisementShowed;
            ChartBoostController.RewardedVideoCompleted -= CBController_RewardedVideoCompleted;
            UnityAdsController.LastAdvertisementShowed -= UnityAdsController_LastAdvertisementShowed;
            UnityAdsController.RewardedVideoCompleted -= UnityAdsController_RewardedVideoCompleted;
        }

        /// <summary>
        /// A failed interstitial or rewarded video is retried on the matching Unity Ads placement,
        /// and the method returns early. No Chartboost AdFinished fires in that case; the Unity Ads
        /// handler reports the outcome. Failures of other ad types fall through and are reported
        /// here.
        /// </summary>
        private void CBController_LastAdvertisementShowed(bool isSuccessful, AdTypes adType, CBLocation showLocation)
        {
            if (!isSuccessful)
            {
                if (adType == AdTypes.Interstitials)
                {
                    ShowAd(adType, UnityAdsPlacements.video, LastAdSource);
                    return;
                }
                if (adType == AdTypes.RewardedVideo)
                {
                    ShowAd(adType, UnityAdsPlacements.rewardedVideo, LastAdSource);
                    return;
                }
            }

            FireAdAdFinished(adType, isSuccessful, MediationTypes.Chartboost);

            // The 0.25 second delay hides the background shortly after the finish event instead of
            // in the same frame.
            MELRETRACoroutineController.DoAfterGivenTime(0.25f, () =>
            {
                _pouSmash.CommonUiController.HideCommonBlockableBg();
            });

            if (!isSuccessful)
                return;

            // Only successful shows stamp the user with the ad type and the current local time.
            GalriTroUser.UpdateGalriTroUser(adType, DateTime.Now);
        }

        private void CBController_RewardedVideoCompleted(bool isSuccessful, int rewardAmount)
        {
            // A reward of zero or less counts as no reward, so a completed video that paid 0
            // raises nothing.
            if (!isSuccessful || rewardAmount <= 0)
                return;

            FireVirtualCurrencyTaken(true, MediationTypes.Chartboost);
        }

        /// <summary>
        /// Unlike the Chartboost handler, this one has no fallback: a failure is reported as
        /// finished at once.
        /// </summary>
        private void UnityAdsController_LastAdvertisementShowed(bool isSuccessful, AdTypes adType, UnityAdsPlacements unityAdsPlacement)
        {
            FireAdAdFinished(adType, isSuccessful, MediationTypes.UnityAds);

            MELRETRACoroutineController.DoAfterGivenTime(0.25f, () =>
            {
                _pouSmash.CommonUiController.HideCommonBlockableBg();
            });

            if (!isSuccessful)
                return;

            GalriTroUser.UpdateGalriTroUser(adType, DateTime.Now);
        }

        private void UnityAdsController_RewardedVideoCompleted(bool isSuccessful)
        {
            if (!isSuccessful)
                return;

            FireVirtualCurrencyTaken(true, MediationTypes.UnityAds);
        }
        #endregion

        #region PsEventHandlers

        private void AuthenticationCompleted(bool isSuccessful, string userId)
        {
            if (!isSuccessful)
                return;
        }

        /// <summary>
        /// The pre-increment passes the new value, so a session count of 2 becomes 3 and 3 is
        /// stored. The null guard covers levels that start before InitializeAdController has run.
        /// </summary>
        private void LevelController_LevelStarted(EpisodeTypes episodeType, int levelId)
        {
            if (GalriTroUser == null)
                return;

            GalriTroUser.UpdateGalriTroUser(++GalriTroUser.LevelPlayedInCurrentSession);
        }

        private void LevelController_LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId,
            int starCount,
            int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
        }

        private void LevelController_SurvivalStarted(EpisodeTypes episodeType)
        {
        }

        private void LevelController_SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
        {
        }
       
        #endregion
        
        /// <summary>
        /// Waits 5 seconds, then caches one interstitial and four rewarded-video locations 1 second
        /// apart, then waits _checkOfferFrequency seconds. The sequence runs once per enumeration;
        /// with a frequency of 30, one pass takes 5 + 4 + 30 = 39 seconds.
        /// </summary>
        private IEnumerator CheckOffersLoop()
        {
            yield return new WaitForSeconds(5);
            ChartBoostController.CacheInterstitial(CBLocation.LevelComplete);
            yield return new WaitForSeconds(1);
            ChartBoostController.CacheRewardedVideo(CBLocation.LevelStart);
            yield return new WaitForSeconds(1);
            ChartBoostController.CacheRewardedVideo(CBLocation.LevelComplete);
            yield return new WaitForSeconds(1);
            ChartBoostController.CacheRewardedVideo(CBLocation.GameScreen);
            yield return new WaitForSeconds(1);
            ChartBoostController.CacheRewardedVideo(CBLocation.IAPStore);
            yield return new WaitForSeconds(_checkOfferFrequency);
        }

        /// <summary>
        /// Blocks ads for ad-free users, and during the LevelStart tutorial step once the player's
        /// highest reached level is above 5, for example 6. Everything else is decided by
        /// GalriTroRequirements from that highest level and this session's level count.
        /// </summary>
        public bool CheckAllAdRequirements(AdTypes adType)
        {
            if (_pouSmash.UserData.AdFreeUser ||
                (_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.LevelStart &&
                 _pouSmash.UserData.UserProgress.MaxAchievedLevelId > 5))
                return false;

            return GalriTroRequirements.CheckAdRequirements(adType, _pouSmash.UserData.UserProgress.MaxAchievedLevelId,
                GalriTroUser.LevelPlayedInCurrentSession);
        }

        /// <summary>
        /// Survival ads skip the level and session rules and depend only on the ad-free flag.
        /// </summary>
        public bool CheckSurvivalAdRequirements(AdTypes adType)
        {
            return !_pouSmash.UserData.AdFreeUser;
        }

        /// <summary>
        /// Asks Chartboost whether an interstitial is cached for this location; the CheckOffersLoop
        /// calls are what fill that cache.
        /// </summary>
        public bool HasInterstitial(CBLocation showLocation)
        {
            return ChartBoostController.HasInterstitial(showLocation);
        }

        public bool HasRewardedVideo(CBLocation showLocation)
        {
            return ChartBoostController.HasRewardedVideo(showLocation);
        }

        /// <summary>
        /// The CBLocation only selects this overload. Interstitials go to the Unity Ads video
        /// placement and rewarded videos to rewardedVideo, and the chosen overload shows the
        /// background and stores the source a second time.
        /// </summary>
        public void ShowAd(AdTypes adType, CBLocation showLocation, AdSource adSource = new AdSource())
        {
            _pouSmash.CommonUiController.ShowCommonBlockableBg();
            LastAdSource = adSource;

            switch (adType)
            {
                case AdTypes.Interstitials:
                    ShowAd(adType, UnityAdsPlacements.video, adSource);
                    break;
                case AdTypes.RewardedVideo:
                    ShowAd(adType, UnityAdsPlacements.rewardedVideo, adSource);
                    break;
            }
        }

        public bool HasInterstitial(UnityAdsPlacements unityAdsPlacement)
        {
            return UnityAdsController.HasInterstitial(unityAdsPlacement);
        }

        public bool HasRewardedVideo(UnityAdsPlacements unityAdsPlacement)
        {
            return UnityAdsController.HasRewardedVideo(unityAdsPlacement);
        }

        /// <summary>
        /// Shows the blocking background before checking availability. It is hidden only in the two
        /// LastAdvertisementShowed handlers, after 0.25 seconds.
        /// </summary>
        public void ShowAd(AdTypes adType, UnityAdsPlacements unityAdsPlacement, AdSource adSource = new AdSource())
        {
            _pouSmash.CommonUiController.ShowCommonBlockableBg();
            LastAdSource = adSource;

            switch (adType)
            {
                case AdTypes.Interstitials:
                {
                    // When nothing is ready, AdStarted reports false without calling the show
                    // method, so subscribers learn of the miss at once.
                    if (HasInterstitial(unityAdsPlacement))
                        FireAdStarted(adType, UnityAdsController.ShowInterstitial(unityAdsPlacement),
                            MediationTypes.UnityAds);
                    else
                        FireAdStarted(adType, false, MediationTypes.UnityAds);
                    break;
                }
                case AdTypes.RewardedVideo:
                {
                    if (HasRewardedVideo(unityAdsPlacement))
                        FireAdStarted(adType, UnityAdsController.ShowRewardedVideo(unityAdsPlacement),
                            MediationTypes.UnityAds);
                    else
                        FireAdStarted(adType, false, MediationTypes.UnityAds);
                    break;
                }
            }
        }

        /// <summary>
        /// The null check means raising an event that has no subscribers does nothing instead of
        /// throwing.
        /// </summary>
        private void FireAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (AdStarted != null)
                AdStarted(adType, isSuccessful, mediationType);
        }

        private void FireAdAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (AdFinished != null)
                AdFinished(adType, isSuccessful, mediationType);
        }

        /// <summary>
        /// Public, unlike the other two raisers, so other code can raise the reward event directly;
        /// both ad handlers call it with true.
        /// </summary>
        public void FireVirtualCurrencyTaken(bool isSuccessful, MediationTypes mediationType)
        {
            if (VirtualCurrencyTaken != null)
                VirtualCurrencyTaken(isSuccessful, mediationType);
        }
    }
}
