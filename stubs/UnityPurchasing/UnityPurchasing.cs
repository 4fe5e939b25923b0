// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the configured products (at Unity's fake-store
// prices) but takes no payment: every purchase fails as declined, unless a test calls
// StandardPurchasingModule.PayNextPurchaseForTest(), which lets the next one go through with a receipt.
using System;
using System.Collections.Generic;
using System.Linq;
using PluginSupport;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Fixed true here, whatever the store says, unlike Unity IAP, which takes it from the
        /// store's product data.
        /// </summary>
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> Products = new List<Product>();

        public Product[] all => Products.ToArray();

        public Product WithID(string id) => Products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule
    {
        internal static bool PayNext;

        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();

        // Test hook: the next InitiatePurchase is paid and processed instead of declined.
        public static void PayNextPurchaseForTest() => PayNext = true;
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection Products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Products.Add(new Product
            {
                definition = new ProductDefinition { id = id, type = type },
                metadata = new ProductMetadata { localizedPriceString = "$0.01", localizedPrice = 0.01m, isoCurrencyCode = "USD" }
            });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                bool paid = StandardPurchasingModule.PayNext && product != null;
                StandardPurchasingModule.PayNext = false;
                PluginLoop.Later(() =>
                {
                    if (!paid)
                    {
                        _listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.transactionID = Guid.NewGuid().ToString("N");
                    product.receipt = $"{{\"Store\":\"fake\",\"TransactionID\":\"{product.transactionID}\",\"Payload\":\"ThisIsFakeReceiptData\"}}";
                    // The returned result is ignored here, so a Pending purchase is not held for
                    // later confirmation as Unity IAP holds it.
                    _listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                });
            }
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.Products);
            // Initialization always succeeds on a later plugin loop turn, even with no products;
            // OnInitializeFailed is never called here.
            PluginLoop.Later(() => listener.OnInitialized(store, store));
        }
    }
}
