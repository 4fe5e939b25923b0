/*
 * Shows one achievement as a list row: localized name and description, type and chakra icons,
 * reward amount, and progress as text and as a slider. SetAchievementValues stores the achievement
 * and must run first, because UpdateAchievementValues and UnlockAchievement read the stored one.
 * UpdateAchievementValues can be called again later to refresh the row.
 */
namespace Assets.Scripts.Game.Views
{
    using Assets.Scripts.Achievements;
    using Assets.Scripts.DTOs;
    using Assets.Scripts.Helpers.Utils;
    using PouSmashLibrary.Data.Helpers.Enums;
    using UnityEngine;
    using UnityEngine.UI;

    public class AchievementItemView : MonoBehaviour
    {
        public Text NameText;
        public Text DescriptionText;
        public Image TypeIcon;
        public Image ChakraIcon;
        public Slider ProgressSlider;
        public Text ProgressCurrentNumberText;
        public GameObject ChiAmountObject;
        public Text ChiAmountText;
        public Image CompletedImage;

        private BaseAchievement _achievement;

        public void SetAchievementValues(BaseAchievement achievement)
        {
            _achievement = achievement;

            // Both branches hide the amount object. UpdateAchievementValues, called next, decides
            // the final visibility of that object and of the completed image.
            if (AchievementController.Intance.IsAchievementUnlocked(_achievement))
            {
                ChiAmountObject.SetActive(false);
                CompletedImage.gameObject.SetActive(true);
            }
            else
            {
                ChiAmountObject.SetActive(false);
                CompletedImage.gameObject.SetActive(false);
            }

            UpdateAchievementValues();
        }

        public void UpdateAchievementValues()
        {
            NameText.text = AchievementController.GetLocalizedAchievementName(_achievement);
            DescriptionText.text = AchievementController.GetLocalizedAchievementDesc(_achievement);
            TypeIcon.sprite = AchievementController.Intance.GetAchivementTypeIcon(_achievement);
            ChakraIcon.sprite = AchievementController.Intance.GetChakraTypeIcon(_achievement.BelongEpisode);

            // The amount text is only written for the default cash reward type; for any other type
            // it keeps whatever it already held.
            if (_achievement.Reward.RewardType == RewardTypes.DefaultCashType)
            {
                ChiAmountText.text = "x" + StringUtils.ConvertToDottedNumber(_achievement.Reward.Amount);
            }

            var isAchievementUnLocked = AchievementController.Intance.IsAchievementUnlocked(_achievement);

            ChiAmountObject.SetActive(!isAchievementUnLocked);
            CompletedImage.gameObject.SetActive(isAchievementUnLocked);

            // An unlocked row shows required/required and a full slider, whatever progress is
            // stored.
            if (isAchievementUnLocked)
            {
                ProgressCurrentNumberText.text =
                    _achievement.GetRequiredProgressValue() + "/" + _achievement.GetRequiredProgressValue();
                ProgressSlider.value = 1;
            }
            else
            {
                ProgressCurrentNumberText.text = _achievement.CurrentProgress + "/" +
                                                 _achievement.GetRequiredProgressValue();
                // Float division gives the fill; for example 3 of 10 gives 0.3. A required value
                // of zero yields infinity or NaN rather than throwing.
                ProgressSlider.value = (float) _achievement.CurrentProgress /
                                       (float) _achievement.GetRequiredProgressValue();
            }
        }

        /// <summary>
        /// Writes the raw name and description fields, not the localized text that
        /// UpdateAchievementValues uses.
        /// </summary>
        public void UnlockAchievement()
        {
            NameText.text = _achievement.AchievementName;
            DescriptionText.text = _achievement.AchievementDesc;
        }
    }
}
