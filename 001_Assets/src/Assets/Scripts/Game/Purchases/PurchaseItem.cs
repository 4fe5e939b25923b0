/*
 * Fills one store tile from a LocalProduct and reacts to the purchase controller's outcome events
 * for that product. The owning popup parents the tile and then calls SetPurchaseInformation. That
 * call stores the product, writes the localized title and price, and dispatches on the product's
 * main type to fill the chi, icon and spell widgets. Every enabled tile subscribes to the same
 * success and failure events, so each handler first filters by product id. A buy press opens the
 * loading popup and starts the purchase. The matching handler closes that popup, shows a result
 * popup and, on success, grants spells, chi and ad-free status locally.
 */
#region

using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Scripts.Game.Purchases
{
    public class PurchaseItem : MonoBehaviour
    {
        /// <summary>
        /// Read by the popup to pack tiles into rows. A oneTimeOnly product whose tile has width
        /// Two hides its whole row container after purchase.
        /// </summary>
        [Header("Purchase Variables")]
        public PurchaseItemWidth PurchaseItemWidth;

        public Text NameText;
        public Text PriceText;
        public Button BuyButton;

        public Text RemainigTimeText;
        /// <summary>
        /// Hidden when the product has no positive bonus percent.
        /// </summary>
        public Text BonusEnergyPercentText;

        [Header("Pack Variables")]
        public Transform ChiBaseTransform;
        public Text ChiAmountText;
        public Image SpecialIconImage;

        public Transform SpellsContainer;
        public GameObject SpellBasePrefab;

        /// <summary>
        /// Set by SetPurchaseInformation. Both event handlers compare incoming product ids against
        /// this product.
        /// </summary>
        private LocalProduct _localProduct;

        public PouSmash _pouSmash { get { return PouSmash.Instance; } }

        #region MonoBehaviour Functions

        /// <summary>
        /// Subscriptions live only while the tile is enabled, so disabled tiles stop reacting to
        /// purchase results.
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

        #endregion

        #region Public Functions

        /// <summary>
        /// The title key is built from the enum name, so productType X looks up
        /// "Common_Store_Product_X". The price comes from the store metadata's already localized
        /// string.
        /// </summary>
        public void SetPurchaseInformation(LocalProduct localProduct)
        {
            _localProduct = localProduct;

            string productTitle = I2.Loc.LocalizationManager.GetTranslation("Common_Store_Product_" + _localProduct.StoreProduct.productType.ToString());
            NameText.text = productTitle;
            PriceText.text = _localProduct.Metadata.localizedPriceString;

            // SpellPurchase reuses the special-offer layout. SpellUpgrade returns before the
            // expiry and bonus steps below, so those widgets are left as in the prefab.
            switch (_localProduct.StoreProduct.productType.GetProductMainType())
            {
                case ProductMainType.RemoveAds:
                    SetPurchaseInfo_RemoveAds();
                    break;
                case ProductMainType.ChiPackage:
                    SetPurchaseInfo_ChiPackage();
                    break;
                case ProductMainType.StarterPack:
                    SetPurchaseInfo_StarterPack();
                    break;
                case ProductMainType.SpecialOffers:
                    SetPurchaseInfo_SpecialOffer();
                    break;
                case ProductMainType.SpellPurchase:
                    SetPurchaseInfo_SpecialOffer();
                    break;
                case ProductMainType.SpellUpgrade:
                    return;
            }

            if (_localProduct.StoreProduct.hoursToExpire > 0)
            {
                MELRETRACoroutineController.StartChildCoroutine(RemainingTimeCoroutine());
            }

            // For example, bonusEnergyPercent 20 shows "save 20%". Zero or a negative value hides
            // the text object instead.
            if (_localProduct.StoreProduct.bonusEnergyPercent > 0)
            {
                BonusEnergyPercentText.text = "save " + _localProduct.StoreProduct.bonusEnergyPercent + "%";
            }
            else
            {
                BonusEnergyPercentText.gameObject.SetActive(false);
            }
        }

        #region Private Functions

        private void SetPurchaseInfo_RemoveAds()
        {
        }

        /// <summary>
        /// Asks the controller for the chi visual that matches the amount and places a copy under
        /// ChiBaseTransform. The label reads "x" followed by the dotted-number form.
        /// </summary>
        private void SetPurchaseInfo_ChiPackage()
        {
            float chiAmount = _localProduct.StoreProduct.GetChiAmount();
            GameObject chiObject = _pouSmash.PurchaseController.GetChiVisualObject(chiAmount);

            Instantiate(chiObject, ChiBaseTransform);
            ChiAmountText.text = "x" + chiAmount.ConvertToDottedNumber();

        }

        /// <summary>
        /// Same chi setup as a chi package, plus a pack icon and spell badges. When the controller
        /// returns no icon, the prefab's own sprite stays.
        /// </summary>
        private void SetPurchaseInfo_StarterPack()
        {
            float chiAmount = _localProduct.StoreProduct.GetChiAmount();
            var chiObject = _pouSmash.PurchaseController.GetChiVisualObject(chiAmount);

            Instantiate(chiObject, ChiBaseTransform);
            ChiAmountText.text = "x" + chiAmount.ConvertToDottedNumber();

            Sprite starterPackIcon = _pouSmash.PurchaseController.GetSpecialPackIcon(_localProduct.StoreProduct.productType);
            if (starterPackIcon != null)
                SpecialIconImage.sprite = starterPackIcon;

            CreatePurchasableSpells();
        }

        private void SetPurchaseInfo_SpecialOffer()
        {
            float chiAmount = _localProduct.StoreProduct.GetChiAmount();
            var chiObject = _pouSmash.PurchaseController.GetChiVisualObject(chiAmount);

            Instantiate(chiObject, ChiBaseTransform);
            // "{0:n0}" rounds to a whole number and groups thousands by the current culture, then
            // commas become dots. Under a comma-grouping culture, 12500 shows as "x12.500".
            ChiAmountText.text = "x" + string.Format("{0:n0}", chiAmount).Replace(',', '.');

            Sprite starterPackIcon = _pouSmash.PurchaseController.GetSpecialPackIcon(_localProduct.StoreProduct.productType);
            if (starterPackIcon != null)
                SpecialIconImage.sprite = starterPackIcon;

            CreatePurchasableSpells();
        }

        /// <summary>
        /// Adds one badge per spell entry. Each badge's Image gets the icon for spellId cast to
        /// PlayerSpellTypes, and its first child Text gets "x" plus the amount. Local scale is
        /// forced to one whatever the prefab's scale.
        /// </summary>
        private void CreatePurchasableSpells()
        {
            foreach (SpellOfStoreProductDTO spell in _localProduct.StoreProduct.spells)
            {
                GameObject spellBaseGo = Instantiate(SpellBasePrefab, SpellsContainer);
                spellBaseGo.transform.localScale = Vector3.one;
                spellBaseGo.GetComponent<Image>().sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithSpriteName((PlayerSpellTypes)spell.spellId);
                spellBaseGo.GetComponentInChildren<Text>().text = "x" + spell.amount;
            }
        }

        IEnumerator RemainingTimeCoroutine()
        {
            yield return new WaitForSeconds(1);
        }

        /// <summary>
        /// The loading popup stays open until one of the purchase event handlers closes it.
        /// </summary>
        public void OnBuyButtonPressed()
        {
            LoadingController.Instance.OpenLoadingPopup(LoadingController.LoadingType.InGame);
            _pouSmash.PurchaseController.BuyWithProductID(_localProduct.StoreProduct.productIdGoogle);
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only the tile whose product id matches acts; the others return at once.
        /// </summary>
        private void PurchaseItemSuccessfulEvent(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
            if (productId != _localProduct.StoreProduct.GetProductId())
                return;

            Debug.LogError("PurchaseItemSuccessfulEvent!!!" + productId);

            // The confirmation popup opens only after the loading popup has closed. The tile
            // title, uppercased with the user's culture, fills the localized format string. No
            // popup is shown when that string is null.
            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                if (I2.Loc.ScriptLocalization.Common_Store_PurchaseSuccessfulDesc != null)
                {
                    var confirmPopupParams = new ConfirmPopupParams(
                        string.Format(I2.Loc.ScriptLocalization.Common_Store_PurchaseSuccessfulDesc, NameText.text.ToUpper(PouSmash.UserCultereInfo)),
                        I2.Loc.ScriptLocalization.Common_Close);

                    Nav.Popup.OpenPopup(confirmPopupParams);
                }
            });

            // Rewards come from the StoreProductDTO found by id in the global product list, not
            // from _localProduct. Spells are added only when the array is non-null, chi is raised
            // locally by the product's chi amount, and a RemoveAds product marks the user ad-free.
            StoreProductDTO storeProduct = PouSmash.Instance.StoreProducts.Find(s => s.GetProductId() == productId);

            if (storeProduct.spells != null)
            {
                for (var i = 0; i < storeProduct.spells.Length; i++)
                    _pouSmash.UserData.AddSpell((PlayerSpellTypes)storeProduct.spells[i].spellId, storeProduct.spells[i].amount);
            }

            _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(storeProduct.GetChiAmount());

            if (storeProduct.productType == ProductTypes.RemoveAds)
            {
                _pouSmash.UserData.AdFreeUser = true;
            }

            // The parent row container is tweened to zero scale over 0.3 s with easeInBack and
            // then deactivated. This removes the whole row that holds this tile.
            if (storeProduct.oneTimeOnly && PurchaseItemWidth == PurchaseItemWidth.Two)
            {
                var finalValue = gameObject.transform.parent.gameObject;

                LeanTween.scale(finalValue, (Vector3.zero * 0.3f), 0.3f).setEase(LeanTweenType.easeInBack)
                         .setOnComplete(() =>
                         {
                             gameObject.transform.parent.gameObject.SetActive(false);
                         });
            }
        }

        /// <summary>
        /// On failure nothing is granted. After the loading popup closes, an error popup with
        /// ErrorCodes.PurchaseFailed names the product, unless the localized string is null.
        /// </summary>
        private void PurchaseItemFailedEvent(string productId)
        {
            if (productId != _localProduct.StoreProduct.GetProductId())
                return;

            Debug.LogError("PurchaseItemFailedEvent!!!" + productId);

            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                if (I2.Loc.ScriptLocalization.Common_Store_PurchaseFailedDesc != null)
                {
                    var errorPopupParams = new ErrorPopupParams(
                        string.Format(I2.Loc.ScriptLocalization.Common_Store_PurchaseFailedDesc, NameText.text.ToUpper(PouSmash.UserCultereInfo)),
                        ErrorCodes.PurchaseFailed, null);

                    Nav.Popup.OpenPopup(errorPopupParams);
                }
            });
        }

        #endregion
    }
}
