/*
 * Shows the player's home base level, here called aura, with its current health and the cost and
 * health of the next level, and sends an upgrade request when the player can afford it. Open
 * subscribes to popup close events and fills the view from the stored level and the stats table
 * keyed by level; OnClosed unsubscribes. On a 200 response, currency, chi energy and level are
 * updated and a confirmation popup with the health gain opens. The view is then refilled and the
 * static AuraUpgraded event reports the new level. Closing that confirmation replays the success
 * particles.
 */
using System;
using Assets.Scripts.DTOs.HomeBaseData;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using I2.Loc;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class AuraUpgradePopupView : PopupView
    {
        /// <summary>
        /// raised after aura upgrade confirmed
        /// </summary>
        public static event Action<int> AuraUpgraded;

        public Image AuraInfoIcon;
        public Text CurrentHealthAmountText;
        public Slider CurrentAuraLevelSlider;
        public Text CurrentUpgradeLevelText;
        public Text UpgradeChiAmountText;
        public Text UpgradeHealthAmountText;
        public Button UpgradeButton;
        public Text UpgradeAuraButtonText;
        public ParticleSystem SuccessfulBuyParticleSystem;

        private int _currentAuraLevel;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            // Paired with the removal in OnClosed; while open, any ConfirmPopupView close plays
            // the success effect.
            Nav.Popup.Closed += Popup_Closed;
            
            InitAuraItems();
        }

        private void Popup_Closed(PouSmashLibrary.Data.Helpers.Enums.ContentType contentType)
        {
            if (contentType != PouSmashLibrary.Data.Helpers.Enums.ContentType.ConfirmPopupView)
                return;

            SuccessfulBuyParticleSystem.Stop();
            // Stop before Play restarts the effect from the beginning even if it is still running.
            SuccessfulBuyParticleSystem.Play();
        }

        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Nav.Popup.Closed -= Popup_Closed;

        }

        public void InitAuraItems()
        {

            // The stats table is indexed by this level cast to byte, so it must hold an entry for
            // the stored level.
            _currentAuraLevel = _pouSmash.UserData.UserHomeBase.level;

            CurrentUpgradeLevelText.text = _currentAuraLevel.ToString();
            CurrentAuraLevelSlider.value = _currentAuraLevel;

            var currentLevelStats = _pouSmash.HomeBase.Stats[(byte)_currentAuraLevel];
            // Next-level stats start as the current ones, so at max level the upgrade fields show
            // current values and no entry beyond max is read.
            var upgradeLevelStats = _pouSmash.HomeBase.Stats[(byte)_currentAuraLevel];

            if (_currentAuraLevel < TempConstants.MAX_AURA_LEVEL)
            {
                upgradeLevelStats = _pouSmash.HomeBase.Stats[(byte)(_currentAuraLevel + 1)];
            }

            if (_currentAuraLevel == TempConstants.MAX_AURA_LEVEL)
            {
                // At max level the button is disabled and its label reads upgrade completed,
                // upper-cased with the user's culture.
                UpgradeButton.interactable = false;
                UpgradeAuraButtonText.text = ScriptLocalization.Common_UpgradeCompleted.ToUpper(PouSmash.UserCultereInfo);
                UpgradeAuraButtonText.color = UpgradeButton.colors.disabledColor;
            }

            CurrentHealthAmountText.text = currentLevelStats.health.ToString();
            UpgradeChiAmountText.text = "x" + upgradeLevelStats.cost.ConvertToDottedNumber();
            UpgradeHealthAmountText.text = upgradeLevelStats.health.ToString();

            AuraItemViewOnSetAuraInfo(_currentAuraLevel);
        }

        private void AuraItemViewOnSetAuraInfo(int auraLevel)
        {
         
            var homeBaseStats = _pouSmash.HomeBase.Stats[(byte)auraLevel];

            var bonus = 100;
            if (_pouSmash.HomeBase.Stats.ContainsKey((byte)(auraLevel - 1)))
                bonus = _pouSmash.HomeBase.Stats[(byte)(auraLevel - 1)].health;

            AuraInfoIcon.sprite = PouSmash.Instance.GeneralSpriteHandler.GetAuraIconWithLevel(auraLevel);

        }

        private void AuraItemViewOnAuraUpgraded(int auraLevel)
        {
            InitAuraItems();
        }

        public void OnUpgradeButtonClick()
        {

            // Affordability is checked against the next level's cost. At max level the button is
            // disabled, so this lookup is not reached through it there.
            if (!PouSmash.Instance.UserData.CheckCostIsAffordable(PouSmash.Instance.HomeBase.Stats[(byte)(_currentAuraLevel + 1)].cost))
            {
                Nav.Popup.Open(PouSmashLibrary.Data.Helpers.Enums.ContentType.NotEnoughMoneyPopupView);
                return;
            }

            // Nothing changes locally until the server answer arrives in the callback below.
            LogicRequestHelper.UpgradeHomeBase(UpgradehomeBaseRequestFinished);
        }

        private void UpgradehomeBaseRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            // No network connection or server error
            if (response == null || response.StatusCode == 0)
									return;

            if (response.StatusCode == 200)
            {
                var reader = new JsonReader(response.DataAsText);
				// The body is mapped to a HomeBaseUpgradeDTO carrying the new currency and the new
				// level.
				var upgradeResult = JsonMapper.ToObject<HomeBaseUpgradeDTO>(reader);

                PouSmash.Instance.UserData.UserCurrency = upgradeResult.userCurrency;
                // Chi energy drops by the cost of the level just reached, which is the price of
                // this upgrade; the text is refreshed after.
                PouSmash.Instance.ChiEnergyController.DecreaseChiEnergy(PouSmash.Instance.HomeBase.Stats[(byte)upgradeResult.level].cost, false);
                PouSmash.Instance.ChiEnergyController.UpdateChiEnergyText();
                PouSmash.Instance.UserData.UserHomeBase.level = upgradeResult.level;

                // Health gained by the upgrade: going from level 2 with health 150 to level 3 with
                // health 200 gives 50.
                var bonus = PouSmash.Instance.HomeBase.Stats[(byte)upgradeResult.level].health - PouSmash.Instance.HomeBase.Stats[(byte)(upgradeResult.level - 1)].health;

                Nav.Popup.OpenPopup(new ConfirmPopupParams(string.Format(ScriptLocalization.Common_Aura_UpgradeDesc,
                                                            bonus), ScriptLocalization.Common_Close));
                // Refilled after the new level is stored, so the view shows it and the following
                // level's cost.
                InitAuraItems();

                // The static event is null when nothing is subscribed, hence the check.
                if (AuraUpgraded != null)
                {
                    AuraUpgraded(upgradeResult.level);
                }
            }
        }

    }
}
