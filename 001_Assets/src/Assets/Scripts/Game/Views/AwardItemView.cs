/*
 * Row that hides its reward contents each time it is enabled, then shows them with a spell icon
 * and amount when OpenReward is given a reward.
 */
namespace Assets.Scripts.Game.Views
{
    using Assets.Scripts.DTOs.UserDatas;
    using PouSmashLibrary.Data.Helpers.Enums;
    using UnityEngine;
    using UnityEngine.UI;

    public class AwardItemView : MonoBehaviour
    {
        
        public GameObject AwardObjects;
        public Image RewardImage;
        public Text RewardAmountText;

        private void OnEnable()
        {
            AwardObjects.SetActive(false);
        }

        public void OpenReward(ExtraUserReward winningReward)
        {
            
            AwardObjects.SetActive(true);
            
            // spellId is narrowed to byte and cast to PlayerSpellTypes to pick the icon; an amount
            // of 5 is shown as x5.
            RewardImage.sprite =
                PouSmash.Instance.GeneralSpriteHandler.GetSpellIconWithSpriteName(
                    (PlayerSpellTypes) (byte) winningReward.spellId, 0, false);

            RewardAmountText.text = $"x{winningReward.amount}";
        }

    }
}
