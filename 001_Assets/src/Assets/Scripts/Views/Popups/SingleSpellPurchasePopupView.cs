/*
 * Sells a single spell upgrade pack through the purchase controller, then asks the server to raise
 * the chosen spell's level. Open stores the spell type and fills the price, range preview and
 * next-level icons. The buy button shows a loading popup and starts the store purchase. The
 * success and failure events from the purchase controller then show a confirm or error popup,
 * whose Closed handler closes this view. The _isSpellUpgraded flag, set by those events, decides
 * in Close whether spell usage counters are reset or raised.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using I2.Loc;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class SingleSpellPurchasePopupView : PopupView
    {
        #region public variables
        public List<Sprite> SpellRangeSprites = new List<Sprite>();
        public Sprite HealSpellEffectPreviewSprite;
        public Image TitleSpellIcon;
        public Image InfoPanelSpellIcon;
        public Image SpellRangeImage;
        public Text PriceText;
        #endregion public variables

        #region private variables
        /// <summary>
        /// Product looked up in Initialize; the purchase handlers compare incoming product ids
        /// against its store id.
        /// </summary>
        private LocalProduct _localProduct;
        private PlayerSpellTypes _spellType;
        /// <summary>
        /// Read by Close: true resets the spell usage counters, false adds the upgrade-purchase
        /// increment.
        /// </summary>
        private bool _isSpellUpgraded;
        #endregion private variables
        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means purchase results reach this view
        /// only while it is active, and a hidden instance never reacts.
        /// </summary>
        private void OnEnable()
        {
            _pouSmash.PurchaseController.PurchaseItemSuccessful += PurchaseItemSuccessfulEvent;
            _pouSmash.PurchaseController.PurchaseItemFailed += PurchaseItemFailedEvent;
        }

        private void OnDisable()
        {
            _pouSmash.PurchaseController.PurchaseItemSuccessful -= PurchaseItemSuccessfulEvent;
            _pouSmash.PurchaseController.PurchaseItemFailed -= PurchaseItemFailedEvent;
        }

        #region PopupView overrides
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            // The cast throws InvalidCastException if the navigation caller passed another params
            // type.
            var spellPurchaseParams = (SingleSpellPurchasePopupParams)navParams;

            _spellType = spellPurchaseParams.SpellType;

            Initialize(_spellType);
        }

        protected override void Close()
        {
            if (_isSpellUpgraded)
            {
                _pouSmash.PurchaseController.ResetDestinationSpellUseAmount();
                _pouSmash.UserData.ResetSpellsUsageAmounts();
            }
            else
            {
                _pouSmash.PurchaseController.IncreaseDestinationSpellUseAmount(TempConstants.INCREASE_AMOUNT_OF_SPELL_USAGE_FOR_UPGRADE_PURCHASE);
            }
            base.Close();
        }
        #endregion PopupView overrides

        #region private methods

        private void Initialize(PlayerSpellTypes playerSpell)
        {
            // The same upgrade pack product is used whichever spell is being upgraded.
            _localProduct = _pouSmash.PurchaseController.PurchasableProductsDict[ProductTypes.SpellUpgradePack1];

            PriceText.text = _localProduct.Metadata.localizedPriceString;

            if(playerSpell == PlayerSpellTypes.Death)
            {
                // Death levels 1 and 2 share the first range sprite and level 3 uses the second.
                if(_pouSmash.UserData.UserSpells[playerSpell].level == 1 || _pouSmash.UserData.UserSpells[playerSpell].level == 2)
                {
                    SpellRangeImage.sprite = SpellRangeSprites[0];
                }
                else if (_pouSmash.UserData.UserSpells[playerSpell].level == 3)
                {
                    SpellRangeImage.sprite = SpellRangeSprites[1];
                }
            }
            else if (playerSpell == PlayerSpellTypes.Heal)
            {
                SpellRangeImage.sprite = HealSpellEffectPreviewSprite;
            }
            else
            {
                // Other spells index by level minus one, e.g. level 2 selects
                // SpellRangeSprites[1].
                SpellRangeImage.sprite = SpellRangeSprites[_pouSmash.UserData.UserSpells[playerSpell].level - 1];
            }

            // Both icons preview the level after the upgrade (current level + 1).
            InfoPanelSpellIcon.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithId(playerSpell, _pouSmash.UserData.UserSpells[playerSpell].level + 1);
            TitleSpellIcon.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithSpriteName(playerSpell, _pouSmash.UserData.UserSpells[playerSpell].level + 1, false);
        }

        public void OnBuyButtonPressed()
        {
            // The loading popup stays open until one of the purchase events closes it.
            LoadingController.Instance.OpenLoadingPopup(LoadingController.LoadingType.InGame);

            _pouSmash.PurchaseController.BuyWithProductID(_localProduct.StoreProduct.productIdGoogle);
        }

        private void PurchaseItemSuccessfulEvent(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
            // The controller raises this event for every product, so results for other products
            // are ignored.
            if (productId != _localProduct.StoreProduct.GetProductId())
            {
                return;
            }

            // The confirm popup opens only after the loading popup has finished closing, so the
            // two are not shown at once.
            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                if(ScriptLocalization.Common_Store_PurchaseSuccessfulDesc != null)
                {
                    Nav.Popup.OpenPopup(new ConfirmPopupParams(string.Format(ScriptLocalization.Common_Store_PurchaseSuccessfulDesc, ScriptLocalization.Common_Store_Product_SpellUpgradePack1), ScriptLocalization.Common_Close));
                    Nav.Popup.Closed += ConfirmPopup_Closed;
                }
            });

            // The server upgrade request is sent at once, in parallel with the popup sequence; its
            // result arrives in OnUpgradeSpellRequestFinished.
            LogicRequestHelper.UpgradeSpell(_spellType, OnUpgradeSpellRequestFinished, true);

            _isSpellUpgraded = true;
        }

        private void PurchaseItemFailedEvent(string productId)
        {
            if (productId != _localProduct.StoreProduct.GetProductId())
            {
                return;
            }

            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                if(ScriptLocalization.Common_Store_PurchaseFailedDesc != null)
                {
                    Nav.Popup.OpenPopup(new ErrorPopupParams(string.Format(ScriptLocalization.Common_Store_PurchaseFailedDesc, ScriptLocalization.Common_Store_Product_SpellUpgradePack1), ErrorCodes.None, null));
                    Nav.Popup.Closed += ErrorPopup_Closed;
                }
            });

            _isSpellUpgraded = false;
        }

        private void OnUpgradeSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // Captured before any change so the completion event can report the level the spell
            // had before the upgrade.
            int oldLevel = _pouSmash.UserData.UserSpells[_spellType].level;

            if (response.StatusCode == 200) // success
            {
                _isSpellUpgraded = true;
                Debug.LogError("OnUpgradeSpellRequestFinished SUCCESSFUL!!!");
                var jsonReader = new JsonReader(response.DataAsText);
                var returnData = JsonMapper.ToObject<Assets.Scripts.DTOs.UpgradeDTO>(jsonReader);

                // The server's returned level replaces the local one, narrowed to byte.
                _pouSmash.UserData.UserSpells[_spellType].level = (byte)returnData.level;

                _pouSmash.PurchaseController.ResetSpellUsageAmounts();
            }
            else // fail
            {
                Debug.LogError("OnUpgradeSpellRequestFinished FAILED !!!!! : " + response.DataAsText);
            }

            // Fired on both success and failure; the first argument is true only for HTTP 200.
            Assets.Scripts.Game.Views.SpellScreenView.FireUpgradeSpellCompleted(
                response.StatusCode == (int)System.Net.HttpStatusCode.OK,
                _spellType,
                oldLevel);
        }

        /// <summary>
        /// Nav.Popup.Closed fires for every popup, so only the closing of a Confirm popup is acted
        /// on; the handler unsubscribes first so a later popup cannot close this view again.
        /// </summary>
        private void ConfirmPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.Confirm)
            {
                return;
            }

            Nav.Popup.Closed -= ConfirmPopup_Closed;

            Close();
        }

        /// <summary>
        /// Same pattern as ConfirmPopup_Closed, for the error popup opened after a failed purchase.
        /// </summary>
        private void ErrorPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.Error)
            {
                return;
            }

            Nav.Popup.Closed -= ErrorPopup_Closed;

            Close();
        }
        #endregion private methods
    }
}
