/*
 * Shows an achievement popup. Open casts the params, stores the achievement and an optional
 * continue callback, fills in the texts and icons, starts a progress count-up and plays the
 * opening clip. OnClosed then runs the callback, so the caller can carry on once the popup has
 * gone. The OK button can close the popup at most once per opening.
 */
using Assets.Scripts.DTOs;
using Assets.Scripts.Navigation.Models;
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Achievements;
using Assets.Scripts.Helpers.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class AchievementPopupView : PopupView
    {
        [Header("Achievement Popup Variables")]
        public Text AchievementNameText;
        public Text AchievementDescText;
        public Image AchievementIconImage;
        public Image SurvivalIconImage;
        public Slider ProgressSlider;
        public Text ProgressAmountText;
        public Text ChiAmountText;

        private BaseAchievement _achievement;
        private System.Action _continueCallback;
        /// <summary>
        /// Reset on each Open; it stops repeated OK presses from calling Close again.
        /// </summary>
        private bool _isOkeyPressed;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            // Cleared after base.Open, so this opening accepts one OK press even if the previous
            // opening used its press.
            _isOkeyPressed = false;
            AchievementPopupParams param = (AchievementPopupParams)navParams;
            _achievement = param.BaseAchievement;
            _continueCallback = param.ContinueCallback;
            SetAchievementParams(_achievement);

            PlayOpeningClipWithoutFade();
        }

        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            // The callback runs after the base closing logic. It stays stored until the next Open
            // replaces it.
            base.OnClosed();
            if (_continueCallback != null)
            {
                _continueCallback();
            }
        }

        private void SetAchievementParams(BaseAchievement baseAchievement)
        {
            AchievementNameText.text = AchievementController.GetLocalizedAchievementName(baseAchievement);
            AchievementDescText.text = AchievementController.GetLocalizedAchievementDesc(baseAchievement);
            AchievementIconImage.sprite = _pouSmash.AchievementController.GetAchivementTypeIcon(baseAchievement);
            // Progress achievements that unlock survival swap the normal icon for the survival
            // icon; every other achievement shows the normal icon.
            if (baseAchievement is ProgressAchievement achievement && achievement.IsSurvivalOpened)
            {
                AchievementIconImage.gameObject.SetActive(false);
                SurvivalIconImage.gameObject.SetActive(true);
            }
            else
            {
                AchievementIconImage.gameObject.SetActive(true);
                SurvivalIconImage.gameObject.SetActive(false);
            }

            // The chi amount is written only for chi-energy rewards; for any other reward type,
            // the text keeps whatever it last held.
            if (baseAchievement.Reward.RewardType == PouSmashLibrary.Data.Helpers.Enums.RewardTypes.Chi_Energy)
            {
                ChiAmountText.text = "x" + baseAchievement.Reward.Amount.ConvertToDottedNumber();
            }
            MELRETRACoroutineController.StartChildCoroutine(ProgressAnimCoroutine(ProgressSlider, ProgressAmountText, baseAchievement.GetRequiredProgressValue(), .75f));
        }

        /// <summary>
        /// Steps 0.02 per wait across 0.75 s, about 38 steps. With stableProgress 10, the text
        /// reads "4/10" when time reaches 0.3, and the final line writes an exact "10/10".
        /// </summary>
        private IEnumerator ProgressAnimCoroutine(Slider slider, Text progressText, int stableProgress, float moveTime)
        {
            float time = 0f;
            while (time < moveTime)
            {
                time += .02f;
                slider.value = time / moveTime;
                progressText.text = (time / moveTime * stableProgress).ToString("F0") + "/" + stableProgress.ToString();

                yield return new WaitForSeconds(.01f);
            }
            time = 0f;
            progressText.text = stableProgress.ToString() + "/" + stableProgress.ToString();
            yield return null;
        }

        public void OnOkeyButtonPressed()
        {
            if (_isOkeyPressed)
            {
                return;
            }
            _isOkeyPressed = true;
            Close();
        }
    }
}
