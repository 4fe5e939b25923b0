/*
 * Store popup that fills a scroll list with PurchaseItem tiles once the purchase controller is
 * ready. If the controller is not initialized, Open starts purchasing initialization and polls
 * every 0.25 s with a spinner; otherwise it runs CheckRequiredEpsidode and builds at once. Close
 * stops that poll. Initialize builds tiles for the purchasable products only on its first run,
 * then on every run adds tiles for the checked closed products, skipping spell upgrades in both.
 * CreatePurchaseItem chooses a prefab by main type and packs tiles into horizontal row containers.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.Game.Purchases;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups.Purchase;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Scripts.Views.Popups
{
    public class PurchaseItemPopupView : PopupView
    {
        [Header("Purchase Item Variables")]
        public Button_Store_WatchAndWin StoreAdVideoObject;

        public GameObject HorizontalItemContainerPrefab;

        public GameObject RemoveAdsItemPrefab;
        public GameObject ChiPackageItemPrefab;
        public GameObject StarterPackItemPrefab;
        public GameObject SpecialOfferItemPrefab;

        public RectTransform PurchaseItemsContainer;
        public ScrollRect PurchaseItemsScrollRect;

        public GameObject RadialLoadingObject;

        #region Private Variables
        /// <summary>
        /// Keeps its value across close and reopen, so purchasable tiles are built once per view
        /// instance.
        /// </summary>
        private bool _isPurchasesCreated;

        /// <summary>
        /// The width total and container of the row currently being filled.
        /// </summary>
        private int _lastHorizontalItemContentWidth;
        private GameObject _lastHorizontalItemContainer;

        private Text _rewardedAdVideoTimerText;
        private Coroutine _checkStoreInitializationCoroutine;

        #endregion

        #region Unity Functions

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            RadialLoadingObject.SetActive(false);

            if (!_pouSmash.PurchaseController.IsInitialized())
            {
                _pouSmash.PurchaseController.InitializePurchasing();
                _checkStoreInitializationCoroutine = MELRETRACoroutineController.StartChildCoroutine(CheckStoreInitializationCoroutine(Initialize));
            }
            else
            {
                _pouSmash.PurchaseController.CheckRequiredEpsidode();
                Initialize();
            }

            PurchaseItemsScrollRect.inertia = false;
            PurchaseItemsScrollRect.movementType = ScrollRect.MovementType.Clamped;
            // For the first 0.6 s the list is clamped and has no inertia. After that it snaps to
            // its anchored origin and regains elastic, inertial scrolling with deceleration 0.135.
            MELRETRACoroutineController.DoAfterGivenTime(0.6f, () =>
            {
                PurchaseItemsContainer.anchoredPosition = new Vector2(0, 0);
                PurchaseItemsScrollRect.inertia = true;
                PurchaseItemsScrollRect.movementType = ScrollRect.MovementType.Elastic;
                PurchaseItemsScrollRect.decelerationRate = 0.135f;
            });
        }

        protected override void Close()
        {
            base.Close();

            if (_checkStoreInitializationCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_checkStoreInitializationCoroutine);
                _checkStoreInitializationCoroutine = null;
            }
        }

        #endregion

        #region Private Functions

        private void Initialize()
        {
            if (!_isPurchasesCreated)
            {
                _isPurchasesCreated = true;

                foreach (var item in PouSmash.Instance.PurchaseController.PurchasableProductsDict)
                {
                    if (item.Key.GetProductMainType() == ProductMainType.SpellUpgrade)
                        continue;

                    CreatePurchaseItem(item.Key, item.Value);
                }
            }

            // Unlike the purchasable products above, closed products are added on every call,
            // including each reopen.
            var checkedProducts = PouSmash.Instance.PurchaseController.GetCheckedClosedProductsDict();

            if (PouSmash.Instance.PurchaseController.GetCheckedClosedProductsDict() != null)
            {
                foreach (var item in checkedProducts)
                {
                    if (item.Key.GetProductMainType() == ProductMainType.SpellUpgrade)
                        continue;

                    CreatePurchaseItem(item.Key, item.Value);
                }
            }
        }

        private void CreatePurchaseItem(ProductTypes productType, LocalProduct product)
        {
            GameObject purchaseItemGo = null;

            switch (productType.GetProductMainType())
            {
                case ProductMainType.RemoveAds:
                    purchaseItemGo = RemoveAdsItemPrefab;
                    break;
                case ProductMainType.ChiPackage:
                    purchaseItemGo = ChiPackageItemPrefab;
                    break;
                case ProductMainType.StarterPack:
                    purchaseItemGo = StarterPackItemPrefab;
                    break;
                case ProductMainType.SpecialOffers:
                    purchaseItemGo = SpecialOfferItemPrefab;
                    break;
                case ProductMainType.SpellPurchase:
                    purchaseItemGo = SpecialOfferItemPrefab;
                    break;
                case ProductMainType.SpellUpgrade:
                    return;
            }

            // The tile is created without a parent so its width can be read before a row is
            // chosen. It is then reparented and reset to unit scale.
            GameObject spw = Instantiate(purchaseItemGo);
            PurchaseItem purchaseItem = spw.GetComponent<PurchaseItem>();

            var tempContentWidth = _lastHorizontalItemContentWidth + (int)purchaseItem.PurchaseItemWidth;

            // A new row starts when adding this tile would push the total past 2, or when no row
            // exists yet. Tiles with cast widths 1, 1 and 2 land in rows [1, 1] and [2].
            if (tempContentWidth > 2 || _lastHorizontalItemContainer == null)
            {
                _lastHorizontalItemContainer = Instantiate(HorizontalItemContainerPrefab, PurchaseItemsContainer);
                _lastHorizontalItemContentWidth = 0;
            }

            _lastHorizontalItemContentWidth += (int)purchaseItem.PurchaseItemWidth;

            spw.transform.SetParent(_lastHorizontalItemContainer.transform);
            spw.transform.localScale = Vector3.one;

            // Product data is applied only after the tile sits in its row.
            purchaseItem.SetPurchaseInformation(product);
        }

        /// <summary>
        /// Shows the spinner while polling every 0.25 s. Once the controller reports initialized,
        /// it hides the spinner and runs the callback if one was given.
        /// </summary>
        private IEnumerator CheckStoreInitializationCoroutine(System.Action continueCallback = null)
        {
            RadialLoadingObject.SetActive(true);

            while (!_pouSmash.PurchaseController.IsInitialized())
            {
                yield return new WaitForSeconds(0.25f);
            }

            RadialLoadingObject.SetActive(false);

            if (continueCallback != null)
                continueCallback();
        }

        #endregion
    }
}
