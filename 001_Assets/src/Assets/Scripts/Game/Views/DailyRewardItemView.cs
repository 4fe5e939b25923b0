/*
 * Holds the UI references and the reward-day flag for one daily reward entry; it has no behavior
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class DailyRewardItemView : MonoBehaviour
    {
        public Text DayText;

        public Text ChiAmountText;

        public Image ChiActive;

        public Image ChiPassive;

        public Image TickImage;

        public bool IsRewardDay;
    }
}
