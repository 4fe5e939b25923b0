/*
 * Lists daily rewards in a horizontal scroll-snap strip and lets the user claim the reward for the
 * current consecutive-login day. The first Open builds one item per reward and fixes the reward
 * day. Every Open then jumps to that day's page. Update allows claiming only while that page is
 * showing. A claim sends a request; success applies the new currency, chi energy and claim date,
 * raises DailyRewardCollected and closes, while a failure re-enables the button.
 */
using Assets.Scripts.DTOs.DailyRewardsData;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.User;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Assets.Scripts.Views.Popups
{
    public class DailyRewardPopupView : PopupView
    {
        /// <summary>
        /// Arguments are the claimed day and the chi energy amount taken from the local reward
        /// list.
        /// </summary>
        public static event Action<int, int> DailyRewardCollected;

        [Header("Daily Reward Variables")]
        public GameObject DailyRewardItemPrefab;

        public RectTransform DailyRewardItemsContainer;
        public ScrollRect DailyRewardScrollRect;
        public Button ClaimButton;
        public Text ClaimButtonText;
        public Color ClaimableColor;
        public Color UnClaimableColor;

        /// <summary>
        /// 1-based day whose reward is claimable; it stays 0 when the login count matches no reward
        /// and does not exceed the reward count.
        /// </summary>
        private int _rewardDay;
        private bool _isRewardsCreated = false;
        private bool _isRewardClaimed = false;
        private HorizontalScrollSnap _horizontalScrollSnap;

        /// <summary>
        /// CurrentScreen is 0-based, so reward day 3 matches screen 2. Checked every frame so the
        /// button follows the user's swiping.
        /// </summary>
        private void Update()
        {
            if (_horizontalScrollSnap != null)
            {
                if ((_horizontalScrollSnap.CurrentScreen() == _rewardDay-1))
                {
                    ClaimButton.interactable = true;
                    ClaimButtonText.color = ClaimableColor;
                }
                else
                {
                    ClaimButton.interactable = false;
                    ClaimButtonText.color = UnClaimableColor;
                }
            }
        }

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            // Items are built only on the first Open; later opens reuse them along with the
            // _rewardDay found then.
            if (!_isRewardsCreated)
            {
                _isRewardClaimed = false;
                _isRewardsCreated = true;
                ClaimButton.enabled = true;

                _horizontalScrollSnap = DailyRewardScrollRect.GetComponent<HorizontalScrollSnap>();
                _horizontalScrollSnap.enabled = true;

                foreach (var reward in _pouSmash.DailyRewards)
                {
                    GameObject rewardGameObject = Instantiate(DailyRewardItemPrefab);
                    _horizontalScrollSnap.AddChild(rewardGameObject);
                    rewardGameObject.transform.localScale = Vector3.one;
                    DailyRewardItemView dailyRewardItemView = rewardGameObject.GetComponent<DailyRewardItemView>();
                    dailyRewardItemView.DayText.text = reward.day.ToString();
                    dailyRewardItemView.ChiAmountText.text = string.Format("x{0}", reward.chiEnergyReward.ConvertToDottedNumber());

                    // A login count equal to a reward's day selects that day. A count above the
                    // number of rewards selects the last day, so with 7 rewards and a count of 9,
                    // day 7 is chosen.
                    if (_pouSmash.UserData.ConsecutiveLoginCount == reward.day)
                    {
                        _rewardDay = reward.day;
                    }
                    else if (_pouSmash.UserData.ConsecutiveLoginCount > _pouSmash.DailyRewards.Count)
                    {
                        _rewardDay = _pouSmash.DailyRewards.Count;
                    }

                    // Marked as the reward day only if it is the chosen day and at least one day
                    // has passed since the last claim.
                    dailyRewardItemView.IsRewardDay = _rewardDay == reward.day && CanClaimDailyReward();

                    // _rewardDay is still 0 for items before the matched day, so they show the
                    // passive icon and tick. With a login count of 3, days 1 and 2 are ticked and
                    // days 3 onward stay active. A count above the reward total sets _rewardDay on
                    // the first item, so nothing is ticked.
                    if (_rewardDay == 0 && !dailyRewardItemView.IsRewardDay)
                    {
                        dailyRewardItemView.ChiActive.gameObject.SetActive(false);
                        dailyRewardItemView.ChiPassive.gameObject.SetActive(true);
                        dailyRewardItemView.TickImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        dailyRewardItemView.ChiActive.gameObject.SetActive(true);
                        dailyRewardItemView.ChiPassive.gameObject.SetActive(false);
                        dailyRewardItemView.TickImage.gameObject.SetActive(false);
                    }
                }
            }

            _pouSmash.ChiEnergyController.gameObject.SetActive(false);
            // Snaps to the reward day's page, which is 0-based, and refreshes the scroll content
            // sizing for the snap items.
            _horizontalScrollSnap.GoToScreen(_rewardDay-1);
            DailyRewardScrollRect.GetComponent<ScrollContentSizeModifier>().SetScrollSnapItems();
        }

        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            _pouSmash.ChiEnergyController.gameObject.SetActive(true);
        }

        /// <summary>
        /// True when GetPassedDayCountAfterTakingReward is 1 or more.
        /// </summary>
        public bool CanClaimDailyReward()
        {
            int passedDayCount = _pouSmash.UserData.GetPassedDayCountAfterTakingReward;

            if (passedDayCount >= 1)
            {
                return true;
            }

            return false;
        }

        public void OnDailyRewardButtonClick()
        {
            // Disabling the button blocks repeat taps while the request is pending. Clicking needs
            // both this and the interactable flag set in Update.
            ClaimButton.enabled = false;
            UserRequestHelper.ClaimDailyReward(OnClaimDailyRewardRequestFinished);
        }

        private void OnClaimDailyRewardRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // A missing response or status 0 means no reply came back, so only the button is
            // restored.
            if (response == null || response.StatusCode == 0)
            {
                ClaimButton.enabled = true;
                return;
            }

            if (response.StatusCode == 200)
            {
                _isRewardClaimed = true;
                JsonReader reader = new JsonReader(response.DataAsText);
                DailyRewardClaimDTO dailyRewardClaimResult = JsonMapper.ToObject<DailyRewardClaimDTO>(reader);

                // The chi amount comes from the local reward list at _rewardDay - 1, while
                // currency and claim date come from the server's reply.
                int collectedChiEnergy = _pouSmash.DailyRewards[(_rewardDay - 1)].chiEnergyReward;

                _pouSmash.UserData.UserCurrency = dailyRewardClaimResult.userCurrency;
                _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(collectedChiEnergy, false, true, 1f, 1f);
                _pouSmash.UserData.LastDailyRewardClaimDate = dailyRewardClaimResult.lastDailyRewardClaimDate;

                FireDailyRewardCollected(_rewardDay, collectedChiEnergy);

                Close();
            }
            else
            {
                _isRewardClaimed = false;
                ClaimButton.enabled = true;
            }
        }

        private void FireDailyRewardCollected(int currentDay, int chiEnergy)
        {
            if (DailyRewardCollected != null)
            {
                DailyRewardCollected(currentDay, chiEnergy);
            }
        }
    }
}
