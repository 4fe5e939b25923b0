/*
 * Shows one chi pack for sale and runs its in-app purchase. InitChiItem fills the labels and
 * stores the product id, and OnBuyButtonClick opens a loading popup and asks PurchaseController to
 * buy that id. The success and failure events close the popup again. PurchaseController events are
 * heard only while the object is enabled, and each handler ignores results for other product ids,
 * so several item views can listen at once. On success the store product with the same id grants
 * its spells and its chi.
 */
using System.Globalization;
using Assets.Scripts.Common;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class NotEnoughChiItemView : MonoBehaviour
    {
        public Text ChiAmountText;
        public Text PriceText;

        public string ProductId;
        public string ProductName;

        public PouSmash _pouSmash { get { return PouSmash.Instance; } }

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

        public void InitChiItem(int chiAmount, string price, string productId, string productName)
        {
            // Groups thousands with the current culture and then swaps commas for dots, so 12500
            // under en-US shows as "x12.500". Group separators other than a comma stay as the
            // culture writes them.
            ChiAmountText.text = "x" + string.Format(CultureInfo.CurrentCulture, "{0:n0}", chiAmount).Replace(',', '.');
            PriceText.text = price;

            ProductId = productId;
            ProductName = productName;
        }

        public void OnBuyButtonClick()
        {
            LoadingController.Instance.OpenLoadingPopup(LoadingController.LoadingType.InGame, null);

            PouSmash.Instance.PurchaseController.BuyWithProductID(ProductId);
        }

        private void PurchaseItemSuccessfulEvent(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
            if (productId != ProductId)
            {
                return;
            }

            Debug.LogError("PurchaseItemSuccessfulEvent!!!" + productId);
            LoadingController.Instance.CloseLoadingPopup(null);

            var storeProductDto = PouSmash.Instance.StoreProducts.Find(s => s.GetProductId() == productId);

            // Each spell listed on the product is added with its own amount, and then the pack's
            // chi amount is added.
            if (storeProductDto.spells != null)
            {
                for (var index = 0; index < storeProductDto.spells.Length; index++)
                {
                    var spell = storeProductDto.spells[index];
                    _pouSmash.UserData.AddSpell((PlayerSpellTypes)spell.spellId, spell.amount);
                }
            }
            _pouSmash.ChiEnergyController.IncreaseChiEnergy(storeProductDto.GetChiAmount(), true);
        }

        private void PurchaseItemFailedEvent(string productId)
        {
            if (productId != ProductId)
            {
                return;
            }

            Debug.LogError("PurchaseItemFailedEvent!!!" + productId);
            LoadingController.Instance.CloseLoadingPopup(null);
        }
    }
}
