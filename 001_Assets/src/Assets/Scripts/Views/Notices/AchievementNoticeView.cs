/*
 * Shows an achievement notice. Open casts the navigation params to AchievementNoticeParams and
 * fills in the name, description and episode icon. It then starts a progress count-up, plays the
 * notification sound and finally hands over to the base notice opening. The count-up coroutine
 * runs through MELRETRACoroutineController rather than on this component.
 */
using System.Collections;
using Assets.Scripts.Achievements;
using Assets.Scripts.DTOs;
using Assets.Scripts.Navigation.Models;
using Assets.Plugins.Raldadex;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Notices
{
    public class AchievementNoticeView : NoticeView
    {
        [Header("Achievement Variables")] 
        public Text AchievementNameText;
        public Text AchievementDescText;
        public Image AchievementIcon;
        public Slider ProgressSlider;
        public Text ProgressText;
        public Image ConfirmImage;
        private AudioSource _audioSource;

        protected override void Open(NavParams navParams)
        {
            // A params object of any other type throws an InvalidCastException here, before
            // anything is shown.
            AchievementNoticeParams param = (AchievementNoticeParams)navParams;
            SetAchievementParams(param.BaseAchievement);
            PouSmash.Instance.AudioController.PlayNotifAudio();

            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }

        private void SetAchievementParams(BaseAchievement baseAchievement)
        {
            AchievementNameText.text = AchievementController.GetLocalizedAchievementName(baseAchievement);
            AchievementDescText.text = AchievementController.GetLocalizedAchievementDesc(baseAchievement);
            // The icon is chosen from the episode the achievement belongs to, not from the
            // achievement itself.
            AchievementIcon.sprite = PouSmash.Instance.AchievementController.GetChakraTypeIcon(baseAchievement.BelongEpisode);
            MELRETRACoroutineController.StartChildCoroutine(ProgressAnimCoroutine(ProgressSlider, ProgressText, baseAchievement.GetRequiredProgressValue(), .5f));
        }
        
        /// <summary>
        /// Advances time by 0.01 per wait across 0.5 s, about 50 steps. With stableProgress 20, the
        /// text reads "10/20" when time reaches 0.25. The final line writes an exact "20/20" even
        /// if the last step rounded short.
        /// </summary>
        private IEnumerator ProgressAnimCoroutine(Slider slider, Text progressText, int stableProgress, float moveTime)
        {
            float time = 0f;
            while (time < moveTime)
            {
                time += .01f;
                slider.value = time / moveTime;
                progressText.text = (time / moveTime * stableProgress).ToString("F0") + "/" + stableProgress.ToString();

                yield return new WaitForSeconds(.01f);
            }
            time = 0f;
            progressText.text = stableProgress.ToString() + "/" + stableProgress.ToString();
            yield return null;
        }
    }
}
