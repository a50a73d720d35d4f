// Stand-in for Unity IAP and the app store (billing, not rebuilt). Products come from
// Resources/IAPProductCatalog.json. The store answers unpaid: it initializes with no receipts, a
// purchase is declined, and receipt validation refuses anything the store did not issue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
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
        Unknown,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class IDs : IEnumerable
    {
        private List<string> stores = new List<string>();

        public void Add(string id, params string[] stores) { this.stores.AddRange(stores); }
        public IEnumerator GetEnumerator() { return stores.GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule first) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            ProductCatalogItem item = ProductCatalog.LoadDefaultCatalog().Find(id) ?? new ProductCatalogItem { id = id, type = type };
            products.Add(item);
            return this;
        }
    }

    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class AmazonApps
    {
        public const string Name = "AmazonAppStore";
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        internal string title;
        internal string description;
        internal string price;
        internal decimal priceValue;
    }

    public class ProductCatalog
    {
        private List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts { get { return products; } }

        internal ProductCatalogItem Find(string id) { return products.Find(p => p.id == id); }

        public static ProductCatalog LoadDefaultCatalog()
        {
            ProductCatalog catalog = new ProductCatalog();
            TextAsset json = Resources.Load<TextAsset>("IAPProductCatalog");
            foreach (JsonElement p in JsonDocument.Parse(json.text).RootElement.GetProperty("products").EnumerateArray())
            {
                catalog.products.Add(new ProductCatalogItem
                {
                    id = p.GetProperty("id").GetString(),
                    type = (ProductType)Enum.Parse(typeof(ProductType), p.GetProperty("type").GetString()),
                    title = p.GetProperty("title").GetString(),
                    description = p.GetProperty("description").GetString(),
                    price = p.GetProperty("price").GetString(),
                    priceValue = p.GetProperty("priceValue").GetDecimal(),
                });
            }
            return catalog;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal Product[] products;

        public Product[] all { get { return products; } }
        public Product WithID(string id) { return Array.Find(products, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    /// <summary>The store: it answers on the frame after a request, as a store answers later.</summary>
    internal sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal static List<string> issuedReceipts = new List<string>();

        internal IStoreListener listener;
        internal ProductCollection collection = new ProductCollection();

        public ProductCollection products { get { return collection; } }

        public void InitiatePurchase(string productId)
        {
            Product product = collection.WithID(productId);
            Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled));
        }

        public T GetExtension<T>() { return (T)(object)this; }

        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }

        internal static void Later(Action action)
        {
            Action once = null;
            once = () =>
            {
                Engine.frameHooks.Remove(once);
                action();
            };
            Engine.frameHooks.Add(once);
        }
    }

    public abstract class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store { listener = listener };
            store.collection.products = builder.products.ConvertAll(item => new Product
            {
                definition = new ProductDefinition { id = item.id },
                metadata = new ProductMetadata { localizedPrice = item.priceValue, localizedPriceString = item.price, localizedTitle = item.title, localizedDescription = item.description },
                availableToPurchase = true,
            }).ToArray();
            Store.Later(() => listener.OnInitialized(store, store));
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception { }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        /// <summary>Refuses every receipt the store did not issue.</summary>
        public IPurchaseReceipt[] Validate(string receipt)
        {
            if (string.IsNullOrEmpty(receipt) || !Store.issuedReceipts.Contains(receipt))
            {
                throw new IAPSecurityException();
            }
            return new IPurchaseReceipt[0];
        }
    }
}
