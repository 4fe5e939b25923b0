/*
 * Plays the end-of-level award sequence. A gift panel pops in; after the player taps it, a
 * foreground effect grows, the extra reward from the finish-level data is revealed, and after a
 * pause the popup either shows the notification prompt or closes. While open it hides the chi
 * energy display and loops the planet audio when effects are on. On close it restores the display,
 * stops the audio and the animation coroutine, and picks the next map screen from the player's
 * progress and tutorial step.
 */
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class AwardsScreenPopupView : PopupView
    {
        #region Inspector Variables

        [Header("Awards Variables")]
        public GameObject GiftPanel;
        public Button GiftPopupAcceptButton;
        public AwardItemView AwardItem;
        public GameObject ForegroundEffect;
        public AudioSource PlanetTurningAudioSource;
        public AudioSource GiftPanelAudioSource;
        public AudioSource PlanetChooseAudioSource;

        #endregion
        private ExtraUserReward _winningAward;
        private Coroutine _planetAnimationCoroutine;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            _pouSmash.ChiEnergyController.gameObject.SetActive(false);

            // The reward is read once, at open, from the data of the last finished level.
            _winningAward = _pouSmash.FinishLevelData.levelRewards.userRewards.extraUserReward;

            OpenGiftPanel();

            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                PlanetTurningAudioSource.loop = true;
                PlanetTurningAudioSource.Play();
            }
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            _pouSmash.ChiEnergyController.gameObject.SetActive(true);

            PlanetTurningAudioSource.Stop();

            _planetAnimationCoroutine.StopChildCoroutine();
            // Cleared after stopping so the field never refers to a run from an earlier open.
            _planetAnimationCoroutine = null;

            // When the highest reached level is a multiple of 40, such as 40 or 80, the Earth map
            // shows; otherwise the tutorial step or the episode map decides.
            if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId % 40 == 0)
            {
                _pouSmash.MapPanelView.ShowEarthMap();
            }
            else if (_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.MapSelectionAfterFirstPointLevel)
            {
                // Game type selection is shown after a 0.6 second delay.
                0.6f.DoAfterGivenTime(_pouSmash.MapPanelView.ShowGameTypeSelection);
            }
            else
            {
                _pouSmash.EpisodeController.ShowEpisodeMap();
            }
        }

        IEnumerator PlanetAnimationCoroutine()
        {
            ForegroundEffect.transform.localScale = Vector3.zero;
            LeanTween.scale(ForegroundEffect.gameObject, Vector2.one * 500, 0.6f);

            // This wait matches the 0.6 second grow tween, so the panel swap and reward reveal
            // happen once the effect is full size.
            yield return new WaitForSeconds(0.6f);

            GiftPanel.SetActive(false);
            AwardItem.OpenReward(_winningAward);

            LeanTween.scale(ForegroundEffect.gameObject, Vector2.zero, 0.6f);

            // 3.6 seconds leaves time for the shrink tween and the reward reveal before moving on.
            yield return new WaitForSeconds(3.6f);

            // If the notification popup is due, closing waits until Notification_PopupClosed sees
            // it close.
            if (_pouSmash.CheckNotificationPopupRequirements(_pouSmash.Config.allowNotificationAfterDays))
            {
                Nav.Popup.Closed += Notification_PopupClosed;
                Nav.Popup.Open(ContentType.NotificationPopupView);
            }
            else
            {
                Close();
            }
        }

        private void OpenGiftPanel()
        {
            GiftPanel.SetActive(true);
            // The panel starts at zero scale and stays hidden for 0.5 seconds before popping in.
            GiftPanel.transform.localScale = Vector3.zero;
            0.5f.DoAfterGivenTime(() =>
            {
                if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
                {
                    GiftPanelAudioSource.Play();
                }
                // Vector3.zero times 0.45 is still zero, so the tween grows the panel from nothing
                // to full size.
                GiftPanel.transform.localScale = Vector3.zero * 0.45f;
                LeanTween.scale(GiftPanel, Vector3.one, 0.45f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
                {
                    // The tap listener is added only after the pop-in finishes, so the gift cannot
                    // be tapped mid animation.
                    GiftPopupAcceptButton.onClick.AddListener(OnGiftPanelGiftButtonClicked);
                });
            });
        }

        private void OnGiftPanelGiftButtonClicked()
        {
            // Any running sequence is stopped first, so a repeated tap restarts it instead of
            // running two at once.
            _planetAnimationCoroutine.StopChildCoroutine();
            _planetAnimationCoroutine = MELRETRACoroutineController.StartChildCoroutine(PlanetAnimationCoroutine());
        }

        private void Notification_PopupClosed(ContentType contentType)
        {
            if (contentType != ContentType.NotificationPopupView)
                return;

            // Removes itself, so only the notification popup close it waited for closes this
            // popup.
            Nav.Popup.Closed -= Notification_PopupClosed;
            Close();
        }

    }
}
