/*
 * Shows one store product and runs its purchase: name, price, chi visual and amount, an optional
 * special icon and the included spells. While the popup is enabled it listens to
 * PurchaseController success and failure events, and each handler ignores other product ids. Open
 * looks the product up by the ProductType in the params and fills the UI. For special offers it
 * also resets the level start counters that have reached their Config thresholds. Buying shows a
 * loading popup and starts the purchase. On success the handler closes the loading popup, opens a
 * confirm popup, grants spells and chi and refreshes the spell slots. On failure it opens an error
 * popup. When either popup closes, Nav.Popup.Close() is called.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups 
{
    public class SinglePurchasePopupView : PopupView
    {
        [Header("Purchase Variables")]
        public Text NameText;
        public Text PriceText;

        public Button BuyButton;
        
        [Header("Pack Variables")]
        public Transform ChiBaseTransform;
        public Text ChiAmountText;
        public Image SpecialIconImage;
        public Transform SpellsContainer;
        public GameObject SpellBasePrefab;

        /// <summary>
        /// Product currently shown, set in SetPurchaseInformation; both purchase handlers compare
        /// incoming ids against it.
        /// </summary>
        private LocalProduct _localProduct;
        /// <summary>
        /// Spell icons made for the shown product, destroyed before a new set is built.
        /// </summary>
        private List<GameObject> _spellObjects = new List<GameObject>();

        /// <summary>
        /// Subscriptions follow enable and disable, so purchase results that arrive while the popup
        /// is hidden are not handled here.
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

        protected override void Open(NavParams navParams)
        {
            var scpParams = (SinglePurchasePopupParams) navParams;

            // The dictionary indexer throws if the ProductType has no entry.
            SetPurchaseInformation(_pouSmash.PurchaseController.PurchasableProductsDict[scpParams.ProductType]);

            //Starter Booster
            if (PurchaseController.GetProductMainType(scpParams.ProductType) == ProductMainType.StarterPack)
            {
                
            }
            //Special Offers
            else if (PurchaseController.GetProductMainType(scpParams.ProductType) == ProductMainType.SpecialOffers)
            {
                //Make single purchase available
                if (_pouSmash.UserData.GetSameLevelStartAmount(_pouSmash.LevelController.CurrentLevel.id)
                    >= _pouSmash.Config.singlePurchaseAppearInLevelStartAmount)
                    _pouSmash.UserData.ResetSameLevelStartAmount();

                // The two counters are checked separately. The current level's start count and the
                // total start count are each reset only when it has reached its own Config
                // threshold, so one can be reset without the other.
                if (_pouSmash.UserData.GetTotalLevelStartAmount()
                    >= _pouSmash.Config.singlePurchaseAppearTotalStartAmount)
                    _pouSmash.UserData.ResetTotalLevelStartAmount();

            }

            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// The name key is built from productType, localized and upper-cased with the user culture.
        /// The price uses the store's localized string. SpellPurchase reuses the special offer
        /// layout, and any other main type sets only name and price.
        /// </summary>
        public void SetPurchaseInformation(LocalProduct localProduct)
        {
            _localProduct = localProduct;

            string productName = ScriptLocalization.Get("Common_Store_Product_" + _localProduct.StoreProduct.productType);
            NameText.text = productName.ToUpper(PouSmash.UserCultereInfo);

            //Set Price
            PriceText.text = _localProduct.Metadata.localizedPriceString;

            //Starter Booster
            switch (PurchaseController.GetProductMainType(_localProduct.StoreProduct.productType))
            {
                case ProductMainType.StarterPack:
                    SetPurchaseInfo_StarterPack();
                    break;
                case ProductMainType.SpecialOffers:
                    SetPurchaseInfo_SpecialOffer();
                    break;
                case ProductMainType.SpellPurchase:
                    SetPurchaseInfo_SpecialOffer();
                    break;
            }
        }

        /// <summary>
        /// Places the chi visual for the amount under ChiBaseTransform and shows the amount with
        /// "{0:n0}". That format rounds to a whole number and groups thousands, so 2500 shows as
        /// "x2,500" in a comma-grouping culture.
        /// </summary>
        private void SetPurchaseInfo_StarterPack()
        {
            float chiAmount = _localProduct.StoreProduct.GetChiAmount();
            GameObject chiObject = _pouSmash.PurchaseController.GetChiVisualObject(chiAmount);
            Instantiate(chiObject, ChiBaseTransform);
            ChiAmountText.text = "x" + string.Format("{0:n0}", chiAmount);
            Sprite specialPackIcon = _pouSmash.PurchaseController.GetSpecialPackIcon(_localProduct.StoreProduct.productType);
            // With no special icon for this product, the existing sprite is left in place.
            if (specialPackIcon != null)
            {
                SpecialIconImage.sprite = specialPackIcon;
            }
            CreatePurchasableSpells();
        }

        private void SetPurchaseInfo_SpecialOffer()
        {
            float chiAmount = _localProduct.StoreProduct.GetChiAmount();
            GameObject chiObject = _pouSmash.PurchaseController.GetChiVisualObject(chiAmount);
            Instantiate(chiObject, ChiBaseTransform);
            // Unlike the starter pack layout, commas become dots here, so 2500 shows as "x2.500".
            ChiAmountText.text = "x" + string.Format("{0:n0}", chiAmount).Replace(',','.');
            Sprite specialPackIcon = _pouSmash.PurchaseController.GetSpecialPackIcon(_localProduct.StoreProduct.productType);
            if (specialPackIcon != null)
            {
                SpecialIconImage.sprite = specialPackIcon;
            }
            CreatePurchasableSpells();
        }

        /// <summary>
        /// Previously created spell objects are destroyed and the list cleared, so reopening with
        /// another product never stacks icons. One object is made per spell, with its scale forced
        /// to 1 after parenting, the spell icon on its Image and "x" plus the amount on its child
        /// Text, so amount 3 reads "x3".
        /// </summary>
        private void CreatePurchasableSpells()
        {
            //Destroy existing objects
            if (_spellObjects != null && _spellObjects.Count > 0)
            {
                for (int i = 0; i < _spellObjects.Count; i++)
                {
                    Destroy(_spellObjects[i]);
                }

                _spellObjects.Clear();
            }

            //Create objects
            for (int i = 0; i < _localProduct.StoreProduct.spells.Length; i++)
            {
                SpellOfStoreProductDTO t = _localProduct.StoreProduct.spells[i];
                GameObject spellObject = Instantiate(SpellBasePrefab, SpellsContainer);
                spellObject.transform.localScale = Vector3.one;
                _spellObjects.Add(spellObject);

                spellObject.GetComponent<Image>().sprite =
                    _pouSmash.GeneralSpriteHandler.GetSpellIconWithSpriteName((PlayerSpellTypes) (byte) t.spellId);
                spellObject.GetComponentInChildren<Text>().text =
                    "x" + t.amount;
            }
        }

        /// <summary>
        /// Each of the two in-game spell slots refreshes its shown amount only if it carries a
        /// SpellBaseSlot component.
        /// </summary>
        private void UpdateSpellSlotAmounts()
        {
            if (_pouSmash.CommonUiController.InGameUiObjects.SpellSlot1.GetComponent<SpellBaseSlot>() != null)
                _pouSmash.CommonUiController.InGameUiObjects.SpellSlot1.GetComponent<SpellBaseSlot>().UpdateSpellAmount();
            
            if (_pouSmash.CommonUiController.InGameUiObjects.SpellSlot2.GetComponent<SpellBaseSlot>() != null)
                _pouSmash.CommonUiController.InGameUiObjects.SpellSlot2.GetComponent<SpellBaseSlot>().UpdateSpellAmount();
        }

        private void CheckPopupStatus(NavParams navParams)
        {
            Close();
        }

        private void Initialize(LocalProduct localProduct)
        {
            _localProduct = localProduct;
        }

        #region PURCHASE

        /// <summary>
        /// The loading popup opened here is closed by whichever purchase handler matches. The
        /// purchase is started with the Google product id, while the handlers match on
        /// GetProductId().
        /// </summary>
        public void OnBuyButtonPressed()
        {
            //Show multipurpose loading
            LoadingController.Instance.OpenLoadingPopup(LoadingController.LoadingType.InGame);
            _pouSmash.PurchaseController.BuyWithProductID(_localProduct.StoreProduct.productIdGoogle);
        }

        /// <summary>
        /// Spells, chi and the slot refresh are applied right away, not when the loading popup
        /// finishes closing. Only the confirm popup waits for that.
        /// </summary>
        private void PurchaseItemSuccessfulEvent(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
            if (productId != _localProduct.StoreProduct.GetProductId())
                return;

            LoadingController.Instance.CloseLoadingPopup(() =>
                    {
                        // If the localized description is null, no confirm popup opens and
                        // ConfirmPopup_Closed is never subscribed.
                        if (ScriptLocalization.Common_Store_PurchaseSuccessfulDesc != null)
                        {
                            Nav.Popup.OpenPopup(new ConfirmPopupParams(string.Format(ScriptLocalization.Common_Store_PurchaseSuccessfulDesc, NameText.text.ToUpper(PouSmash.UserCultereInfo)),ScriptLocalization.Common_Close));
                            Nav.Popup.Closed += ConfirmPopup_Closed;
                        }
                    }
                );

            // What the user receives is read from PouSmash.Instance.StoreProducts by id, not from
            // _localProduct.
            StoreProductDTO storeProduct = PouSmash.Instance.StoreProducts.Find(s => s.GetProductId() == productId);

            //Spells to user
            if (storeProduct.spells != null)
            {
                for (int i = 0; i < storeProduct.spells.Length; i++)
                {
                    // spellId is cast through byte into PlayerSpellTypes, and AddSpell gets that
                    // spell's amount.
                    PlayerSpellTypes spellType = (PlayerSpellTypes) (byte) storeProduct.spells[i].spellId;
                    _pouSmash.UserData.AddSpell(spellType, storeProduct.spells[i].amount);
                }
            }

            //Update spell user-interface
            UpdateSpellSlotAmounts();

            //Chi to user
            _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(storeProduct.GetChiAmount());
        }

        /// <summary>
        /// Matches the success path for the same product: the loading popup is closed, then an
        /// error popup opens with ErrorCodes.PurchaseFailed and the upper-cased product name.
        /// </summary>
        private void PurchaseItemFailedEvent(string productId)
        {
            if (productId != _localProduct.StoreProduct.GetProductId())
                return;

            LoadingController.Instance.CloseLoadingPopup(()=>
                {
                    if (ScriptLocalization.Common_Store_PurchaseFailedDesc != null)
                    {
                        Nav.Popup.OpenPopup(new ErrorPopupParams(string.Format(
                            ScriptLocalization.Common_Store_PurchaseFailedDesc, NameText.text.ToUpper(PouSmash.UserCultereInfo))
                        ,ErrorCodes.PurchaseFailed));
                        Nav.Popup.Closed += ErrorPopup_Closed;
                    }
                }
            );
        }

        /// <summary>
        /// Reacts only to the confirm popup's closing, unsubscribes so it runs once, then calls
        /// Nav.Popup.Close() with no content type.
        /// </summary>
        private void ConfirmPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.ConfirmPopup)
                return;

            Nav.Popup.Closed -= ConfirmPopup_Closed;
            Nav.Popup.Close();
        }

        /// <summary>
        /// Same pattern as ConfirmPopup_Closed, for the error popup opened after a failed purchase.
        /// </summary>
        private void ErrorPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.ErrorPopup)
                return;

            Nav.Popup.Closed -= ErrorPopup_Closed;
            Nav.Popup.Close();
        }

        #endregion
    }
}
