using Assets.Scripts.DTOs;
using UnityEngine.Purchasing;

namespace Assets.Scripts
{
    // A store product of the config with the store's own product for it
    public class LocalProduct
    {
        public StoreProductDTO StoreProduct;
        public Product PurchaseProduct;

        public LocalProduct(StoreProductDTO storeProduct, Product purchaseProduct)
        {
            StoreProduct = storeProduct;
            PurchaseProduct = purchaseProduct;
        }

        public ProductMetadata Metadata
        {
            get { return PurchaseProduct.metadata; }
        }

        public string Receipt
        {
            get { return PurchaseProduct.receipt; }
        }
    }
}
