/*
 * InitializePurchasing registers the server's store products with Unity IAP; once the store
 * answers, a server eligibility check sorts the sellable ones into an open list and a closed list
 * that waits until the player's episode allows their spells. CheckRequiredEpsidode moves closed
 * products out in two steps, so a newly opened product sits in a side list for one call before it
 * joins the open list, though it can already be bought. Only one purchase runs at a time, tracked
 * by an in-flight product id. Successful spell uses are counted in ObscuredPrefs and, against a
 * threshold that can grow, pick the spell for the upgrade offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Helpers.Requests.Payment;
using CodeStage.AntiCheat.ObscuredTypes;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Common
{
    [Serializable]
    public class ProductSpriteDictionary : SerializableDictionary<ProductTypes, Sprite> { }

    // In-app purchases over Unity IAP. A purchase the store takes is validated by the server, which grants it;
    // each BuyWithProductID ends in exactly one PurchaseItemSuccessful or PurchaseItemFailed.
    // Also decides when the single purchase and the single spell upgrade offers are shown.
    public class PurchaseController : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Prefix of the per-spell use counters; the spell type's enum name is appended, giving one
        /// key per spell.
        /// </summary>
        private const string SpellUseAmountKey = "SpellUseAmount_";
        private const string DestinationSpellUseAmountKey = "DestinationSpellUseAmount";

        // Chi piles from small to big, one for each chi pack of the store
        public List<GameObject> ChiVisualObjects;
        public ProductSpriteDictionary SpecialPackIcons;

        /// <summary>
        /// Arguments: product type, store product id, ISO currency code and localized price, raised
        /// just before the store is asked to buy.
        /// </summary>
        public event Action<ProductTypes, string, string, decimal> PurchaseItemStarted;
        /// <summary>
        /// Arguments: product id, store transaction id, receipt, currency code and localized price,
        /// raised only after server validation succeeds.
        /// </summary>
        public event Action<string, string, string, string, decimal> PurchaseItemSuccessful;
        /// <summary>
        /// Argument: the product id, or the in-flight id when the store gave no product.
        /// </summary>
        public event Action<string> PurchaseItemFailed;

        /// <summary>
        /// Products on sale now, keyed by product type; filled once the eligibility check answers.
        /// </summary>
        public Dictionary<ProductTypes, LocalProduct> PurchasableProductsDict = new Dictionary<ProductTypes, LocalProduct>();

        // Products whose spells need an episode the player has not reached yet
        private readonly Dictionary<ProductTypes, LocalProduct> _closedProductsDict = new Dictionary<ProductTypes, LocalProduct>();
        // Closed products opened by the last CheckRequiredEpsidode, not yet shown in the store
        private Dictionary<ProductTypes, LocalProduct> _checkedClosedProductsDict;

        private IStoreController _storeController;
        /// <summary>
        /// _isInitializing blocks a second start while Unity IAP or the eligibility check is still
        /// running; _isInitialized turns true only at the end of the eligibility callback.
        /// </summary>
        private bool _isInitializing;
        private bool _isInitialized;
        /// <summary>
        /// Id of the purchase in flight, or null; while set, BuyWithProductID refuses any other
        /// purchase.
        /// </summary>
        private string _purchasingProductId;

        private static PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        /// <summary>
        /// The spell-use event is static, so the handler is removed on disable; without that a
        /// disabled or destroyed controller would keep counting uses.
        /// </summary>
        private void OnEnable()
        {
            SpellItem.SpellIsUsedEvent += SpellItem_SpellIsUsedEvent;
        }

        private void OnDisable()
        {
            SpellItem.SpellIsUsedEvent -= SpellItem_SpellIsUsedEvent;
        }

        #region Store

        public void InitializePurchasing()
        {
            // Calls during a start or after success do nothing; a failed start clears
            // _isInitializing in OnInitializeFailed, so a later call can retry.
            if (_isInitialized || _isInitializing)
                return;

            _isInitializing = true;

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (StoreProductDTO storeProduct in _pouSmash.StoreProducts)
            {
                // One-time-only products are registered as non-consumable, all others as
                // consumable.
                builder.AddProduct(storeProduct.GetProductId(),
                    storeProduct.oneTimeOnly ? ProductType.NonConsumable : ProductType.Consumable);
            }

            // Returns at once; Unity IAP answers later with OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
        {
            return _isInitialized;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            // The store is ready here, but _isInitialized stays false until
            // OnProductsEligibilityChecked runs, so purchases are refused until then.
            StartCoroutine(PaymentRequestHelper.CheckProductsEligibility(_pouSmash.StoreProducts, OnProductsEligibilityChecked));
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            _isInitializing = false;
            Debug.LogWarning("Purchasing could not be initialized: " + error);
        }

        // One-time-only products are sold only while the server says the player has not bought them.
        private void OnProductsEligibilityChecked(bool isSuccessful, OneTimeOnlyProductDTO[] eligibleProducts)
        {
            // A reset during the check nulls the controller, and the late answer is dropped.
            if (_storeController == null)
                return;

            foreach (StoreProductDTO storeProduct in _pouSmash.StoreProducts)
            {
                Product product = _storeController.products.WithID(storeProduct.GetProductId());
                // Products the store does not know or cannot sell are left out of both lists.
                if (product == null || !product.availableToPurchase)
                    continue;

                // When the check failed, isSuccessful short-circuits before eligibleProducts is
                // read and every one-time-only product is withheld; when it succeeded, a one-time
                // product is kept only if its type is in the returned list.
                if (storeProduct.oneTimeOnly &&
                    !(isSuccessful && eligibleProducts.Any(p => p.productType == storeProduct.productType)))
                    continue;

                var localProduct = new LocalProduct(storeProduct, product);
                // Each product goes into exactly one list; a later entry with the same product
                // type replaces the earlier one.
                if (IsRequiredEpisodeReached(storeProduct))
                    PurchasableProductsDict[storeProduct.productType] = localProduct;
                else
                    _closedProductsDict[storeProduct.productType] = localProduct;
            }

            _isInitializing = false;
            _isInitialized = true;
        }

        private static bool IsRequiredEpisodeReached(StoreProductDTO storeProduct)
        {
            // Products without spells need no episode.
            if (storeProduct.spells == null)
                return true;

            int maxReachedEpisode = (int)_pouSmash.UserData.UserProgress.MaxAchievedLevelId.GetMaxReachedEpisode();
            foreach (SpellOfStoreProductDTO spell in storeProduct.spells)
            {
                PouSmashLibrary.Data.Spell.Spell spellData;
                // A spell missing from the spell table does not close the product. Example: a
                // spell needing episode 3 while the player's highest reached episode is 2 closes
                // it; at 3 it opens.
                if (_pouSmash.Spells.TryGetValue((PlayerSpellTypes)spell.spellId, out spellData) &&
                    spellData.MinEpisodeRequirement > maxReachedEpisode)
                    return false;
            }
            return true;
        }

        // The products opened by the last check join the store's list; the closed ones the player can now have
        // are opened, to be added to the store by its next look at GetCheckedClosedProductsDict.
        public void CheckRequiredEpsidode()
        {
            // The batch opened by the previous call joins the open list only now, one call late.
            if (_checkedClosedProductsDict != null)
            {
                foreach (var item in _checkedClosedProductsDict)
                    PurchasableProductsDict[item.Key] = item.Value;
            }

            // A fresh dictionary each call, empty when nothing opened; after the first call it
            // stays non-null until a reset.
            _checkedClosedProductsDict = new Dictionary<ProductTypes, LocalProduct>();
            // ToList copies the matches first, since removing from _closedProductsDict while
            // enumerating it would throw.
            foreach (var item in _closedProductsDict.Where(p => IsRequiredEpisodeReached(p.Value.StoreProduct)).ToList())
            {
                _checkedClosedProductsDict.Add(item.Key, item.Value);
                _closedProductsDict.Remove(item.Key);
            }
        }

        /// <summary>
        /// Null until CheckRequiredEpsidode first runs, and again after a reset.
        /// </summary>
        public Dictionary<ProductTypes, LocalProduct> GetCheckedClosedProductsDict()
        {
            return _checkedClosedProductsDict;
        }

        public void BuyWithProductID(string productId)
        {
            LocalProduct localProduct = FindLocalProduct(productId);
            // A refusal fires PurchaseItemFailed at once, before anything reaches the store. A
            // second purchase while one runs is refused, and since its id differs from the
            // in-flight one, the running purchase keeps its slot.
            if (!_isInitialized || localProduct == null || _purchasingProductId != null)
            {
                Debug.LogWarning("Purchase of " + productId + " cannot start");
                FirePurchaseItemFailed(productId);
                return;
            }

            _purchasingProductId = productId;

            if (PurchaseItemStarted != null)
                PurchaseItemStarted(localProduct.StoreProduct.productType, productId, localProduct.Metadata.isoCurrencyCode,
                    localProduct.Metadata.localizedPrice);

            // The store answers later through ProcessPurchase or OnPurchaseFailed.
            _storeController.InitiatePurchase(productId);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string productId = e.purchasedProduct.definition.id;
            LocalProduct localProduct = FindLocalProduct(productId);
            // An id found in neither the open list nor the just-opened one fails, yet the
            // transaction is still completed with the store.
            if (localProduct == null)
            {
                FirePurchaseItemFailed(productId);
                return PurchaseProcessingResult.Complete;
            }

            // The server validates asynchronously while Complete is returned at once, so the store
            // finishes the transaction before the server has answered; listeners learn the outcome
            // only from the callback.
            StartCoroutine(PaymentRequestHelper.PurchasePackUnity(localProduct, isValidated =>
            {
                if (!isValidated)
                {
                    FirePurchaseItemFailed(productId);
                    return;
                }

                // A one-time product leaves the open list so it is not offered again.
                if (localProduct.StoreProduct.oneTimeOnly)
                    PurchasableProductsDict.Remove(localProduct.StoreProduct.productType);

                // The slot is freed before PurchaseItemSuccessful is raised, so a handler may
                // start the next purchase.
                _purchasingProductId = null;
                if (PurchaseItemSuccessful != null)
                    PurchaseItemSuccessful(productId, e.purchasedProduct.transactionID, localProduct.Receipt,
                        localProduct.Metadata.isoCurrencyCode, localProduct.Metadata.localizedPrice);

                _pouSmash.UserData.TotalPaymentCount++;
            }));

            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogWarning("Purchase failed: " + failureReason);
            // The store may pass no product; the in-flight id is used then.
            FirePurchaseItemFailed(product != null ? product.definition.id : _purchasingProductId);
        }

        private void FirePurchaseItemFailed(string productId)
        {
            // The slot is freed only when the failure concerns the purchase in flight; a refused
            // second purchase leaves the first running.
            if (productId == _purchasingProductId)
                _purchasingProductId = null;

            if (PurchaseItemFailed != null)
                PurchaseItemFailed(productId);
        }

        private LocalProduct FindLocalProduct(string productId)
        {
            // Products opened by the last check are searched too, so they can be bought before
            // they join PurchasableProductsDict.
            var products = _checkedClosedProductsDict == null
                ? PurchasableProductsDict.Values
                : PurchasableProductsDict.Values.Concat(_checkedClosedProductsDict.Values);
            // Linear search; null when no product has the id.
            return products.FirstOrDefault(p => p.StoreProduct.GetProductId() == productId);
        }

        public void ResetPurchaseController()
        {
            // Back to the state before InitializePurchasing, so it can run again; event
            // subscribers and stored spell counts are kept.
            _storeController = null;
            _isInitializing = false;
            _isInitialized = false;
            _purchasingProductId = null;
            PurchasableProductsDict.Clear();
            _closedProductsDict.Clear();
            _checkedClosedProductsDict = null;
        }

        #endregion

        #region Visuals

        // The pile of the biggest chi pack the amount reaches (the smallest pile below them all).
        public GameObject GetChiVisualObject(float chiAmount)
        {
            // Counts the chi packs whose amount the value reaches, and the pile list is indexed by
            // that count minus one. Example: packs of 100, 500 and 1200 with 600 chi reach two,
            // giving index 1; 50 chi reaches none and is clamped to index 0; 5000 reaches all
            // three, index 2.
            int reachedPacks = _pouSmash.StoreProducts.Count(p =>
                p.productType.GetProductMainType() == ProductMainType.ChiPackage && p.GetChiAmount() <= chiAmount);
            return ChiVisualObjects[Math.Clamp(reachedPacks - 1, 0, ChiVisualObjects.Count - 1)];
        }

        public Sprite GetSpecialPackIcon(ProductTypes productType)
        {
            // Null when no icon is set for the type.
            return SpecialPackIcons.ContainsKey(productType) ? SpecialPackIcons[productType] : null;
        }

        public static ProductMainType GetProductMainType(ProductTypes productType)
        {
            return productType.GetProductMainType();
        }

        #endregion

        #region Single purchase offer

        // Offered at and after its appear place's level, when the player is stuck on the level or every so many level starts.
        public bool ShouldOpenSinglePurchasePopup(int levelId)
        {
            // Example: appear places at levels 5 and 12 with level 9 pick level 5's place; below
            // level 5 there is none and no offer.
            SinglePurchaseAppearPlaceDTO appearPlace = GetSinglePurchaseAppearPlace(levelId);
            if (appearPlace == null || !PurchasableProductsDict.ContainsKey(appearPlace.productType))
                return false;

            // Either count alone is enough: starts of this level, or starts of all levels,
            // reaching its configured amount.
            return _pouSmash.UserData.GetSameLevelStartAmount(levelId) >= _pouSmash.Config.singlePurchaseAppearInLevelStartAmount ||
                   _pouSmash.UserData.GetTotalLevelStartAmount() >= _pouSmash.Config.singlePurchaseAppearTotalStartAmount;
        }

        public ProductTypes GetSinglePurchaseType(int levelId)
        {
            // The appear place is null below the first place's level, so call this only where
            // ShouldOpenSinglePurchasePopup returned true.
            return GetSinglePurchaseAppearPlace(levelId).productType;
        }

        private static SinglePurchaseAppearPlaceDTO GetSinglePurchaseAppearPlace(int levelId)
        {
            return _pouSmash.SinglePurchaseAppearPlaces
                .Where(p => p.levelId <= levelId)
                .OrderByDescending(p => p.levelId)
                .FirstOrDefault();
        }

        #endregion

        #region Single spell purchase offer

        // The upgrade pack is offered for the most used spell that can still be upgraded, once its uses reach the destination.
        public bool ShouldOpenSingleSpellPurchasePopup()
        {
            // The offer needs the upgrade pack on sale and a spell chosen by
            // GetSingleSpellPurchaseType.
            return PurchasableProductsDict.ContainsKey(ProductTypes.SpellUpgradePack1) &&
                   GetSingleSpellPurchaseType() != PlayerSpellTypes.None;
        }

        public PlayerSpellTypes GetSingleSpellPurchaseType()
        {
            int destination = GetDestinationSpellUseAmount();
            PlayerSpellTypes spellType = PlayerSpellTypes.None;
            // A spell qualifies when its count reaches the destination and beats every earlier
            // one; ties keep the first seen, and starting at 0 means a spell with no uses is never
            // picked. Example: destination 10 and uses 12, 15 and 8 pick the spell with 15.
            int mostUses = 0;

            foreach (var userSpell in _pouSmash.UserData.UserSpells)
            {
                PouSmashLibrary.Data.Spell.Spell spell;
                // Spells missing from the table, and those whose level has reached their count of
                // stat entries, cannot be upgraded and are skipped.
                if (!_pouSmash.Spells.TryGetValue(userSpell.Key, out spell) || userSpell.Value.level >= spell.SpellStats.Count)
                    continue;

                int uses = GetSpellUseAmount(userSpell.Key);
                if (uses >= destination && uses > mostUses)
                {
                    mostUses = uses;
                    spellType = userSpell.Key;
                }
            }

            return spellType;
        }

        private void SpellItem_SpellIsUsedEvent(bool isSuccessful, PlayerSpellTypes spellType, int spellLevel, int levelId)
        {
            // Only successful uses count, each adding one to the spell's stored total.
            if (isSuccessful)
                ObscuredPrefs.SetInt(SpellUseAmountKey + spellType, GetSpellUseAmount(spellType) + 1);
        }

        private static int GetSpellUseAmount(PlayerSpellTypes spellType)
        {
            // Zero for a spell never counted.
            return ObscuredPrefs.GetInt(SpellUseAmountKey + spellType, 0);
        }

        public void ResetSpellUsageAmounts()
        {
            // Deletes the counter of every spell type, so each reads 0 again.
            foreach (PlayerSpellTypes spellType in Enum.GetValues(typeof(PlayerSpellTypes)))
                ObscuredPrefs.DeleteKey(SpellUseAmountKey + spellType);
        }

        private static int GetDestinationSpellUseAmount()
        {
            // Falls back to the starting amount until a destination is stored.
            return ObscuredPrefs.GetInt(DestinationSpellUseAmountKey, TempConstants.START_SPELL_USAGE_AMOUNT_FOR_UPGRADE_PURCHASE);
        }

        public void ResetDestinationSpellUseAmount()
        {
            ObscuredPrefs.SetInt(DestinationSpellUseAmountKey, TempConstants.START_SPELL_USAGE_AMOUNT_FOR_UPGRADE_PURCHASE);
        }

        public void IncreaseDestinationSpellUseAmount(int increaseAmount)
        {
            // Raises the threshold from its current value, for example a stored 10 and an increase
            // of 5 store 15, so the offer waits for more uses.
            ObscuredPrefs.SetInt(DestinationSpellUseAmountKey, GetDestinationSpellUseAmount() + increaseAmount);
        }

        #endregion
    }
}
