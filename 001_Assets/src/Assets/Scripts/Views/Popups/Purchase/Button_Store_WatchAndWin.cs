/*
 * Drives the store's rewarded-video button through three states. These are a cooldown measured
 * from the user's last watch time, a wait for an ad to become available, and the ad sequence that
 * grants chi. Init works out the reward for the furthest-reached episode, then
 * CheckWatchVideoStatus starts the countdown, polls for an ad, or enables the button. A click
 * chains handlers on GalriTroController: AdStarted, then VirtualCurrencyTaken and AdFinished,
 * which drop their subscriptions as they fire. On finish, the watch time is sent to the server,
 * and a 200 reply restarts the countdown and, if the reward was taken, requests the chi. The
 * main-menu store button mirrors the same enabled or timer state.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Raldadex.GalriTro;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.Helpers.Requests.User;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using ChartboostSDK;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

#endregion

namespace Assets.Scripts.Views.Popups.Purchase
{
    public class Button_Store_WatchAndWin : MonoBehaviour
    {
        public Button ButtonWatchAndWin;
        public Text ChiAmountText;

        public GameObject TimerPanel;

        public Image[] ClacketImages;
        public Color ClacketDisabelColor;

        /// <summary>
        /// StoreVideoAdWatched is raised after a finished ad whose currency callback reported
        /// success. StoreVideoAdTimerFinished is raised when the countdown reaches zero.
        /// </summary>
        public static event Action StoreVideoAdWatched;
        public static Action StoreVideoAdTimerFinished;

        /// <summary>
        /// Set from the click until the ad fails to start or finishes. While set, further clicks
        /// are ignored.
        /// </summary>
        private bool _isInTransaction;
        /// <summary>
        /// Written by the currency callback. It is read when the ad finishes and again in the
        /// server reply callback.
        /// </summary>
        private bool _isVideoWatched;

        private Text _timerText;
        /// <summary>
        /// The handles belong to coroutines run by MELRETRACoroutineController. Null means not
        /// running, which lets the start methods run at most one of each.
        /// </summary>
        private Coroutine _storeAdVideoActivationCoroutine;
        private Coroutine _checkHasRewardedAdCoroutine;

        private int _watchAdVideoReward;

        public PouSmash _pouSmash { get { return PouSmash.Instance; } }

        #region MonoBehaviour Functions

        /// <summary>
        /// Init re-runs on every enable, so the reward and button state are recomputed each time
        /// the store opens.
        /// </summary>
        public void OnEnable()
        {
            Init();
        }

        /// <summary>
        /// Only the availability poll is stopped here; a running countdown keeps its handle.
        /// </summary>
        private void OnDisable()
        {
            if (_checkHasRewardedAdCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_checkHasRewardedAdCoroutine);
                _checkHasRewardedAdCoroutine = null;
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// The timer Text is cached once. A rewarded video is requested for the IAPStore location
        /// before checking status, and the reward is looked up in RewardedVideoAmounts by the
        /// episode reached through MaxAchievedLevelId.
        /// </summary>
        public void Init()
        {
            if (_timerText == null)
                _timerText = TimerPanel.GetComponentInChildren<Text>();

            _isInTransaction = false;

            _pouSmash.GalriTroController.ChartBoostController.CacheRewardedVideo(CBLocation.IAPStore);

            EpisodeTypes maxReachedEpisode = PousmashUtil.GetMaxReachedEpisode(_pouSmash.UserData.UserProgress.MaxAchievedLevelId);
            _watchAdVideoReward = _pouSmash.RewardedVideoAmounts[maxReachedEpisode];

            ChiAmountText.text = "x" + _watchAdVideoReward.ConvertToDottedNumber();

            CheckWatchVideoStatus();
        }

        /// <summary>
        /// Acts only while a countdown is running. It stops the countdown and re-runs Init, which
        /// recomputes the remaining time from the stored watch time.
        /// </summary>
        public void RestartAdVideoCountDown()
        {
            if (_storeAdVideoActivationCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_storeAdVideoActivationCoroutine);
                _storeAdVideoActivationCoroutine = null;

                OnEnable();
            }
        }

        /// <summary>
        /// EnableWatchVideoAdButton(false) already stops both coroutines and clears their handles,
        /// so the null check below always starts a fresh countdown.
        /// </summary>
        private void StartAdVideoCountDown()
        {
            EnableWatchVideoAdButton(false);

            ButtonWatchAndWin.interactable = false;

            for (int i = 0; i < ClacketImages.Length; i++)
                ClacketImages[i].color = ClacketDisabelColor;

            if (_storeAdVideoActivationCoroutine == null)
                _storeAdVideoActivationCoroutine = MELRETRACoroutineController.StartChildCoroutine(StoreAdVideoActivationCoroutine());
        }

        private void StartCheckHasRewardedCoroutine()
        {
            EnableWatchVideoAdButton(false);

            if (_checkHasRewardedAdCoroutine == null)
                _checkHasRewardedAdCoroutine = MELRETRACoroutineController.StartChildCoroutine(CheckHasRewardedAdCoroutine());
        }

        /// <summary>
        /// Passing false stops both coroutines. In either case the timer panel, here and on the
        /// main-menu store button, is shown exactly when the button is inactive.
        /// </summary>
        private void EnableWatchVideoAdButton(bool isActive)
        {
            if (!isActive)
            {
                if (_storeAdVideoActivationCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(_storeAdVideoActivationCoroutine);
                    _storeAdVideoActivationCoroutine = null;
                }

                if (_checkHasRewardedAdCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(_checkHasRewardedAdCoroutine);
                    _checkHasRewardedAdCoroutine = null;
                }
            }

            _pouSmash.MapPanelView.IslandMapController.MainMenuStoreButton.EnableStoreAdVideo(isActive);

            _pouSmash.MapPanelView.IslandMapController.MainMenuStoreButton.EnableStoreTimerPanel(!isActive);

            TimerPanel.SetActive(!isActive);

            if (isActive)
            {
                ButtonWatchAndWin.interactable = true;

                for (int i = 0; i < ClacketImages.Length; i++)
                    ClacketImages[i].color = ClacketDisabelColor;
            }
            else
            {
                ButtonWatchAndWin.interactable = false;

                for (int i = 0; i < ClacketImages.Length; i++)
                    ClacketImages[i].color = ClacketDisabelColor;
            }
        }

        #endregion

        #region Public Functions
        public void OnWatchAndWinButtonClicked()
        {
            if (_isInTransaction) return;
            _isInTransaction = true;
            _isVideoWatched = false;

            ButtonWatchAndWin.interactable = false;

            // The start handler is attached before ShowAd, so it is in place whenever the ad
            // reports starting.
            _pouSmash.GalriTroController.AdStarted += GalriTroController_RewardedVideoAdStarted;
            _pouSmash.GalriTroController.ShowAd(AdTypes.RewardedVideo, CBLocation.IAPStore, AdSource.Player);
        }

        /// <summary>
        /// Events for other ad types are ignored and leave this handler subscribed. A failed start
        /// ends the transaction; a successful one attaches the currency and finish handlers.
        /// </summary>
        private void GalriTroController_RewardedVideoAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo) { return; }

            _pouSmash.GalriTroController.AdStarted -= GalriTroController_RewardedVideoAdStarted;

            if (!isSuccessful)
            {
                _isInTransaction = false;
                return;
            }

            _pouSmash.GalriTroController.VirtualCurrencyTaken += GalriTroController_VirtualCurrencyTaken;
            _pouSmash.GalriTroController.AdFinished += GalriTroController_RewardedVideoAdFinished;
        }

        private void GalriTroController_VirtualCurrencyTaken(bool isSuccessful, MediationTypes mediationType)
        {
            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
            _isVideoWatched = isSuccessful;
        }

        /// <summary>
        /// Both handlers are removed here, since the currency callback may never have fired. The
        /// watch time is sent to the server whether or not the reward was taken. The unwatched
        /// branch also stamps the local watch time at once.
        /// </summary>
        private void GalriTroController_RewardedVideoAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo) { return; }

            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
            _pouSmash.GalriTroController.AdFinished -= GalriTroController_RewardedVideoAdFinished;

            SetRewardedVideoWatchTime();

            if (!_isVideoWatched)
            {
                _isInTransaction = false;

                _pouSmash.UserData.LastRewardedVideoWatchTime = PousmashUtil.PouSmashDateTimeNow;

                return;
            }

            _isInTransaction = false;
            FireStoreVideoAdWatched();
        }

        private void SetRewardedVideoWatchTime()
        {
            UserRequestHelper.SetLastRewardedVideoWatchTime(PousmashUtil.PouSmashDateTimeNow,
                OnSetRewardedVideoWatchTimeCompleted);
        }

        /// <summary>
        /// Status 0 is ignored. On 200 the local watch time is stamped and the countdown restarts,
        /// then chi is requested only if the reward was taken. Any other status is only logged.
        /// </summary>
        private void OnSetRewardedVideoWatchTimeCompleted(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
                return;

            if (response.StatusCode == 200)
            {
                _pouSmash.UserData.LastRewardedVideoWatchTime = PousmashUtil.PouSmashDateTimeNow;

                StartAdVideoCountDown();

                if (!_isVideoWatched)
                    return;

                _pouSmash.ChiEnergyController.SendAddChiEnergyRequest(_watchAdVideoReward);
            }
            else
            {
                Debug.LogError("OnSetRewardedVideoWatchTimeCompleted FAILED !!!!! : " + response.DataAsText);
            }
        }

        /// <summary>
        /// The comparison is strict. With a frequency of 30, a last watch 30.5 minutes ago allows a
        /// new ad, but exactly 30 minutes does not.
        /// </summary>
        public static bool CanWatchStoreAdVideo()
        {
            if ((PousmashUtil.PouSmashDateTimeNow
                 - PouSmash.Instance.UserData.LastRewardedVideoWatchTime).TotalMinutes >
                PouSmash.Instance.Config.adRequirements.rewardedVideoWatchFrequency)
                return true;

            return false;
        }

        public void CheckWatchVideoStatus()
        {
            if (CanWatchStoreAdVideo())
            {
                // An ad counts as available from either the IAPStore location or the Unity Ads
                // rewarded placement.
                bool hasRewardedVideo = (_pouSmash.GalriTroController.HasRewardedVideo(CBLocation.IAPStore) || _pouSmash.GalriTroController.HasRewardedVideo(UnityAdsPlacements.rewardedVideo));

                if (!hasRewardedVideo)
                {
                    StartCheckHasRewardedCoroutine();
                }
                else
                {
                    EnableWatchVideoAdButton(true);
                }

            }
            else
                StartAdVideoCountDown();
        }

        /// <summary>
        /// Elapsed time is capped at the frequency, so the remaining time computed from it is never
        /// negative.
        /// </summary>
        private TimeSpan GetPassedTimeForStoreAdVideo()
        {
            if ((PousmashUtil.PouSmashDateTimeNow
                 - _pouSmash.UserData.LastRewardedVideoWatchTime).TotalMinutes >
                _pouSmash.Config.adRequirements.rewardedVideoWatchFrequency)
                return new TimeSpan(0, _pouSmash.Config.adRequirements.rewardedVideoWatchFrequency, 0);

            return PousmashUtil.PouSmashDateTimeNow - _pouSmash.UserData.LastRewardedVideoWatchTime;
        }

        private IEnumerator StoreAdVideoActivationCoroutine()
        {
            TimerPanel.SetActive(true);

            _pouSmash.MapPanelView.IslandMapController.MainMenuStoreButton.EnableStoreAdVideo(false);

            _pouSmash.MapPanelView.IslandMapController.MainMenuStoreButton.EnableStoreTimerPanel(true);

            // For example, with a frequency of 30 minutes and a last watch 12 min 20 s ago, the
            // remaining time is 17:40. That snapshot is counted down by one second per real-time
            // second and does not re-read the clock.
            var remainingTimeToWatchStoreVideo =
                new TimeSpan(0, _pouSmash.Config.adRequirements.rewardedVideoWatchFrequency, 0) - GetPassedTimeForStoreAdVideo();


            while (remainingTimeToWatchStoreVideo.TotalSeconds > 0)
            {
                _timerText.text = String.Format("{0:00}:{1:00}", remainingTimeToWatchStoreVideo.Minutes, remainingTimeToWatchStoreVideo.Seconds);

                _pouSmash.MapPanelView.IslandMapController.MainMenuStoreButton.UpdateStoreAdVideoTimer(remainingTimeToWatchStoreVideo);

                remainingTimeToWatchStoreVideo = remainingTimeToWatchStoreVideo - TimeSpan.FromSeconds(1);

                yield return new WaitForSecondsRealtime(1);
            }
            
            FireStoreVideoAdTimerFinished();

            EnableWatchVideoAdButton(true);
        }

        /// <summary>
        /// Hides both timer panels and checks every 2 real-time seconds until either ad source has
        /// a video, then enables the button.
        /// </summary>
        private IEnumerator CheckHasRewardedAdCoroutine()
        {
            TimerPanel.SetActive(false);

            _pouSmash.MapPanelView.IslandMapController.MainMenuStoreButton.EnableStoreTimerPanel(false);

            while ((!_pouSmash.GalriTroController.HasRewardedVideo(CBLocation.IAPStore))
                && !(_pouSmash.GalriTroController.HasRewardedVideo(UnityAdsPlacements.rewardedVideo)))
            {
                yield return new WaitForSecondsRealtime(2);
            }

            EnableWatchVideoAdButton(true);
        }

        private void FireStoreVideoAdTimerFinished()
        {
            if (StoreVideoAdTimerFinished != null)
                StoreVideoAdTimerFinished.Invoke();
        }

        private void FireStoreVideoAdWatched()
        {
            if (StoreVideoAdWatched != null)
                StoreVideoAdWatched.Invoke();
        }

        #endregion
    }
}
