/*
 * Keeps the displayed chi energy balance and its link to the stored user currency and the server.
 * Increases either set the text at once or roll it up over time in a coroutine. Amounts to send
 * are gathered in a pending total that a later request posts. When the add reply arrives, the gap
 * between the server balance and the local stored balance is animated in and saved. Decreases take
 * effect on screen at once and are gathered until SendUseChiEnergyRequest posts them. Gains from
 * enemies and droppables are counted apart from the balance and reset at each story or survival
 * level start.
 */
using System;
using System.Collections;
using BestHTTP;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Plugins.Raldadex;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

namespace Assets.Scripts.Game.Controllers
{
    public class ChiEnergyController : MonoBehaviour
    {
        public Text ChiEnergyAmountText;
        public GameObject AddButton;
        public GameObject ChiEnergyIcon;
        public GameObject ChiEnergyVisuals;

        /// <summary>
        /// Chi earned from enemies this level, kept out of the balance and the event;
        /// GetExtraChiEnergyReward sums it with the bonus counter.
        /// </summary>
        [HideInInspector]
        public int GainedChiEnergyFromEnemies;

        [HideInInspector]
        public int GainedChiEnergyFromBonus;

        /// <summary>
        /// Displayed balance. It can differ from UserCurrency.chiEnergy until a request reply, the
        /// end of the roll-up coroutine or UpdateChiEnergyText brings them back together.
        /// </summary>
        public int CurrentChiEnergyAmount { get; set; }

        private PouSmash _pouSmash
        {
            get
            {
                return PouSmash.Instance;
            }
        }

        /// <summary>
        /// Animated additions not yet applied. A restarted coroutine adds to this rather than
        /// replacing it, so an interrupted roll-up's amount carries over; it is zeroed once
        /// applied.
        /// </summary>
        private int _chiAdditionAmountWithAnimation;
        private Coroutine _chiAdditionCoroutine;
        /// <summary>
        /// Pending total for SendAddChiEnergyRequest, cleared when its reply arrives, whether or
        /// not the request succeeded.
        /// </summary>
        private int _increaseAmount;
        /// <summary>
        /// Pending total for SendUseChiEnergyRequest, cleared when its reply arrives.
        /// </summary>
        private int _decreaseAmount;
        /// <summary>
        /// Icon offset used while the game panel is active (see ArrangeEnergyBarUi).
        /// </summary>
        private readonly Vector3 _chiEnergyButtonInGamePosition = new Vector3(150f, 0f, 0f);
        private readonly Vector3 _chiEnergyButtonNormalPosition = Vector3.zero;

        /// <summary>
        /// Arguments are the flow type, the change amount and a resulting balance.
        /// </summary>
        public static event Action<ChiFlowTypes, int, int> ChiEnergyChanged;

        // Use this for initialization
        private void Start()
        {
            // Falls back to 0 when no user data is loaded yet.
            CurrentChiEnergyAmount = _pouSmash.UserData != null ? _pouSmash.UserData.UserCurrency.chiEnergy : 0;
            // Both level-start handlers zero the per-level gain counters.
            LevelController.LevelStarted += ChiEnergyController_OnStoryModeLevelStarted;
            LevelController.SurvivalStarted += LevelController_SurvivalStarted;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.I))
            {
                IncreaseChiEnergyLocaly(100);
            }
        }

        private void OnEnable()
        {
            // Refreshes the text from CurrentChiEnergyAmount so it is current when the indicator
            // is shown again.
            ChiEnergyAmountText.gameObject.SetActive(true);
            ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount);
        }


        #region Increase Chi Energy

        /// <summary>
        /// Enemy and droppable gains only feed the per-level counters and raise no event. Other
        /// gains resync, pulse the visuals, add to the pending request total and update the
        /// display.
        /// </summary>
        public void IncreaseChiEnergy(int increaseAmount, bool updateUserCurrency = false, bool isFromEnemy = false, bool isFromDroppable = false, bool useAnimation = false)
        {
            if (!isFromEnemy && !isFromDroppable)
            {
                // The display is reset to the stored balance first, so earlier unsaved local
                // changes drop out: stored 500, shown 520, increase 30 gives 530.
                CurrentChiEnergyAmount = _pouSmash.UserData.UserCurrency.chiEnergy;

                LeanTween.scale(ChiEnergyVisuals, Vector3.one * 1.1f, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
                {
                    LeanTween.scale(ChiEnergyVisuals, Vector3.one, 0.2f).setEase(LeanTweenType.easeInBack);
                });

                // The pending total builds up across calls, and the event below reports this
                // running total rather than just this call's amount.
                _increaseAmount += increaseAmount;
                if (useAnimation)
                {
                    if (_chiAdditionCoroutine != null)
                    {
                        MELRETRACoroutineController.StopChildCoroutine(_chiAdditionCoroutine);
                        _chiAdditionCoroutine = null;
                    }
                    _chiAdditionCoroutine = MELRETRACoroutineController.StartChildCoroutine(IncreaseChiEnergyCoroutine(increaseAmount));
                }
                else
                {
                    CurrentChiEnergyAmount += increaseAmount;
                    ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount);
                }

                // With animation the balance is not yet raised here, so the pre-animation value is
                // stored; the coroutine writes the final value when it ends.
                if (updateUserCurrency)
                {
                    PouSmash.Instance.UserData.UserCurrency.chiEnergy = CurrentChiEnergyAmount;
                }

                FireChiEnergyChanged(ChiFlowTypes.Increase, _increaseAmount, CurrentChiEnergyAmount);
            }
            else if (isFromEnemy)
            {
                GainedChiEnergyFromEnemies += increaseAmount;
            }
            else if (isFromDroppable)
            {
                GainedChiEnergyFromBonus += increaseAmount;
            }
        }

        /// <summary>
        /// Unlike IncreaseChiEnergy, this neither resyncs from user currency nor adds to the
        /// pending request total.
        /// </summary>
        public void IncreaseChiEnergyLocaly(int increaseAmount, bool updateUserCurrency = false,
            bool useAnimation = false, float animationTime = 1f, float animationDelay = 1f)
        {
            if (useAnimation)
            {
                if (_chiAdditionCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(_chiAdditionCoroutine);
                    _chiAdditionCoroutine = null;
                }
                _chiAdditionCoroutine = MELRETRACoroutineController.StartChildCoroutine(IncreaseChiEnergyCoroutine(increaseAmount, animationTime, animationDelay));
            }
            else
            {
                CurrentChiEnergyAmount += increaseAmount;
                ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount);
            }

            if (updateUserCurrency)
            {
                PouSmash.Instance.UserData.UserCurrency.chiEnergy = CurrentChiEnergyAmount;
            }

            FireChiEnergyChanged(ChiFlowTypes.Increase, increaseAmount, CurrentChiEnergyAmount);
        }

        private IEnumerator IncreaseChiEnergyCoroutine(int increaseAmount, float time = 1f, float delay = 1f)
        {
            // Example: 40 left from an interrupted roll-up plus 60 new rolls up 100 in total.
            _chiAdditionAmountWithAnimation += increaseAmount;
            yield return new WaitForSeconds(delay);

            float passedTime = 0f;
            // Shows an interpolated value, one step per physics update. With time 1, total 100 and
            // passedTime 0.5, it shows the balance plus 50.
            while (passedTime < time)
            {
                // ReSharper disable once PossibleLossOfFraction
                ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount + ((int)(passedTime / time * _chiAdditionAmountWithAnimation)));
                passedTime += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount + _chiAdditionAmountWithAnimation);
            // Only here does the balance absorb the animated amount, and the user currency is
            // written whatever updateUserCurrency was.
            CurrentChiEnergyAmount += _chiAdditionAmountWithAnimation;
            PouSmash.Instance.UserData.UserCurrency.chiEnergy = CurrentChiEnergyAmount;
            _chiAdditionAmountWithAnimation = 0;
        }

        /// <summary>
        /// Posts the running total from IncreaseChiEnergy; zero or negative totals send nothing.
        /// </summary>
        public void SendAddChiEnergyRequest()
        {
            if (_increaseAmount <= 0)
            {
                return;
            }

            LogicRequestHelper.AddChiEnergy(_increaseAmount, OnAddChiEnergyRequestFinished);
        }

        /// <summary>
        /// Posts the given amount, yet the shared reply handler still clears _increaseAmount.
        /// </summary>
        public void SendAddChiEnergyRequest(int increaseAmount)
        {
            if (increaseAmount <= 0)
            {
                return;
            }

            LogicRequestHelper.AddChiEnergy(increaseAmount, OnAddChiEnergyRequestFinished);
        }

        private void OnAddChiEnergyRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response != null && response.StatusCode == 200)
            {

                LitJson.JsonReader reader = new LitJson.JsonReader(response.DataAsText);
                var resultObject = LitJson.JsonMapper.ToObject<UseEnergyDTO>(reader);

                // Server balance minus local stored balance. For example, 650 − 600 = 50, which is
                // animated in and saved; the result may be zero or negative.
                var diff = resultObject.userCurrency.chiEnergy - _pouSmash.UserData.UserCurrency.chiEnergy;
                IncreaseChiEnergyLocaly(diff, true, true);
            }
            else
            {
                Debug.LogError("OnAddChiEnergyRequestFinished FAILED !!!!!");
            }

            // Cleared even on failure, so the unsent amount is not kept for another try.
            _increaseAmount = 0;
        }

        #endregion Increase Chi Energy


        #region Decrease Chi Energy

        /// <summary>
        /// The display drops at once with no lower bound, while the event reports the stored
        /// balance, not the reduced display.
        /// </summary>
        public void DecreaseChiEnergy(int decreaseAmount, bool sendRequest = false)
        {
            _decreaseAmount += decreaseAmount;
            CurrentChiEnergyAmount -= decreaseAmount;
            FireChiEnergyChanged(ChiFlowTypes.Decrease, decreaseAmount, _pouSmash.UserData.UserCurrency.chiEnergy);
            ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount);

            if (sendRequest)
            {
                SendUseChiEnergyRequest();
            }
        }

        /// <summary>
        /// Counts the display down by one every 0.03 s for the pending decrease, so 50 takes 1.5 s.
        /// </summary>
        private IEnumerator DecreaseChiEnergyCoroutine()
        {
            for (int i = 0; i < _decreaseAmount; i++)
            {
                CurrentChiEnergyAmount--;
                ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount);
                yield return new WaitForSeconds(0.03f);
            }

            StopCoroutine("DecreaseChiEnergyCoroutine");
        }

        public void SendUseChiEnergyRequest()
        {
            if (_decreaseAmount <= 0)
            {
                return;
            }
            LogicRequestHelper.UseChiEnergy(_decreaseAmount, OnUseChiEnergyRequestFinished);
        }

        private void OnUseChiEnergyRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response != null && response.StatusCode == 200)
            {
                Debug.LogError("OnUseChiEnergyRequestFinished SUCCESSFUL!!!");
                LitJson.JsonReader reader = new LitJson.JsonReader(response.DataAsText);
                var resultObject = LitJson.JsonMapper.ToObject<UseEnergyDTO>(reader);
                // Replaces the whole currency object with the server's, then resyncs the display
                // from it.
                _pouSmash.UserData.UserCurrency = resultObject.userCurrency;
                UpdateChiEnergyText();
                // A second event for the same decrease, now carrying the server balance.
                FireChiEnergyChanged(ChiFlowTypes.Decrease, _decreaseAmount, _pouSmash.UserData.UserCurrency.chiEnergy);
            }
            else
            {
                Debug.LogError("OnUseChiEnergyRequestFinished FAILED !!!!!");
            }

            _decreaseAmount = 0;
        }

        /// <summary>
        /// Compares against the stored balance, not the display; on a shortfall it can open the chi
        /// store popup.
        /// </summary>
        public bool CheckChiAmountIsEnough(int requireAmount, bool showChiShop = false)
        {
            bool isEnough = _pouSmash.UserData.UserCurrency.chiEnergy >= requireAmount;
            if (!isEnough)
            {
                if (showChiShop)
                {
                    Nav.Popup.Open(ContentType.ChiStore);
                }

                return false;
            }

            return true;
        }

        #endregion Decrease Chi Energy


        private void FireChiEnergyChanged(ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
        {
            if (ChiEnergyChanged != null)
            {
                ChiEnergyChanged(chiFlowType, changeAmount, lastChiAmount);
            }
        }

        private void ChiEnergyController_OnStoryModeLevelStarted(EpisodeTypes episodeType, int levelId)
        {
            GainedChiEnergyFromBonus = 0;
            GainedChiEnergyFromEnemies = 0;
        }

        private void LevelController_SurvivalStarted(EpisodeTypes episodeType)
        {
            GainedChiEnergyFromBonus = 0;
            GainedChiEnergyFromEnemies = 0;
        }

        /// <summary>
        /// Sum of gains since the last story or survival level start.
        /// </summary>
        public int GetExtraChiEnergyReward()
        {
            return GainedChiEnergyFromEnemies + GainedChiEnergyFromBonus;
        }

        /// <summary>
        /// Hides the whole object; OnEnable refreshes the text when it is shown again.
        /// </summary>
        public void SetVisibilityChiEnergyIndicator(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public void UpdateChiEnergyText()
        {
            CurrentChiEnergyAmount = _pouSmash.UserData.UserCurrency.chiEnergy;
            ChiEnergyAmountText.text = StringUtils.ConvertToDottedNumber(CurrentChiEnergyAmount);
        }

        public void ArrangeEnergyBarUi()
        {
            // The add button shows only while the game panel is inactive.
            AddButton.SetActive(!_pouSmash.GamePanelView.gameObject.activeInHierarchy);

            // The icon position is picked inside the DoAfterFixedUpdate callback, reading the
            // panel state when the callback runs.
            _pouSmash.DoAfterFixedUpdate(() =>
            {
                ChiEnergyIcon.transform.localPosition = _pouSmash.GamePanelView.gameObject.activeInHierarchy
                    ? _chiEnergyButtonInGamePosition
                    : _chiEnergyButtonNormalPosition;
            });
        }
    }
}
