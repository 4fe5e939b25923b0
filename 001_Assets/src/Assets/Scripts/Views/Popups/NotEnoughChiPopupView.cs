/*
 * Fills the not-enough-chi popup with the three chi energy store products each time it opens,
 * giving each item view its energy amount, localized price, Google product id and translated name.
 */
using System.Collections.Generic;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using I2.Loc;

namespace Assets.Scripts.Views.Popups
{
    public class NotEnoughChiPopupView : PopupView
    {
        public List<NotEnoughChiItemView> ChiItemsList;
        
        private readonly ProductTypes[] _chiProducts = new ProductTypes[]
        {
            ProductTypes.ChiEnergy20,
            ProductTypes.ChiEnergy50,
            ProductTypes.ChiEnergy100,
        };
        
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            InitChiItems();
        }

        protected override void Close()
        {
            base.Close();
        }

        public void InitChiItems()
        {
            // The same index reads _chiProducts and ChiItemsList, so ChiItemsList needs at least
            // three views in matching order.
            for (int i = 0; i < _chiProducts.Length; i++)
            {
                // This is a return, not a skip: if the second product is missing, the second and
                // third views stay unfilled.
                if(!_pouSmash.PurchaseController.PurchasableProductsDict.ContainsKey(_chiProducts[i]))
                    return;
                
                var chiEnergyStoreProductDto = _pouSmash.PurchaseController.PurchasableProductsDict[_chiProducts[i]].StoreProduct;
                // The key is built from the product type, for example "Common_Store_Product_"
                // followed by the ChiEnergy50 type.
                string translationString = LocalizationManager.GetTranslation("Common_Store_Product_" + chiEnergyStoreProductDto.productType, true);
                
                ChiItemsList[i].InitChiItem(chiEnergyStoreProductDto.energyAmount, _pouSmash.PurchaseController.PurchasableProductsDict[chiEnergyStoreProductDto.productType].Metadata.localizedPriceString, chiEnergyStoreProductDto.productIdGoogle, translationString);
            }
        }
    }
}
