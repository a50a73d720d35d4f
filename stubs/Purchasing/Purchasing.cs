// Stand-in for Unity IAP and the app store (billing, not rebuilt). Products come from
// Resources/IAPProductCatalog.json. The store answers unpaid: a purchase is declined unless the
// host's StandIn.AppStore.Approve() was called in this run; then the store issues a signed receipt
// and keeps it in its records (a file under persistentDataPath, as a phone's store keeps its
// purchases), from which a later start or a restore hands each product its receipt. Receipt
// validation refuses anything the store did not sign.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIn
{
    /// <summary>Host side of the store: a test's own call that makes it approve purchases in this run.</summary>
    public static class AppStore
    {
        internal static bool approves;

        public static void Approve() { approves = true; }
    }
}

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

        /// <summary>
        /// The id is dropped and only the store names are kept; Unity IAP's IDs maps each store
        /// name to the id.
        /// </summary>
        public void Add(string id, params string[] stores) { this.stores.AddRange(stores); }
        public IEnumerator GetEnumerator() { return stores.GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule first) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // A product listed in the catalog keeps the catalog's type, and storeIDs is ignored;
            // Unity IAP defines the product with the type and store ids passed here.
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
            // With no IAPProductCatalog asset, json is null and the next line throws; Unity IAP
            // returns an empty catalog instead.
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

    public interface IGooglePlayStoreExtensions
    {
        void RestoreTransactions(Action<bool> callback);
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
    internal sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
    {
        /// <summary>
        /// The store's signing key, made anew in each process and held only in memory (no run
        /// resets it), so no receipt but one this store issued can pass; the app is given it to
        /// check receipts (GooglePlayTangle).
        /// </summary>
        internal static readonly byte[] key = RandomNumberGenerator.GetBytes(32);

        internal IStoreListener listener;
        internal ProductCollection collection = new ProductCollection();

        public ProductCollection products { get { return collection; } }

        private static string RecordsPath { get { return Path.Combine(Application.persistentDataPath, "AppStore", "purchases.json"); } }

        public void InitiatePurchase(string productId)
        {
            Product product = collection.WithID(productId);
            if (!StandIn.AppStore.approves)
            {
                Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }
            List<string> records = Records();
            records.Add(Issue(productId, "GPA." + Guid.NewGuid().ToString("N"), DateTime.UtcNow));
            Directory.CreateDirectory(Path.GetDirectoryName(RecordsPath));
            File.WriteAllText(RecordsPath, JsonSerializer.Serialize(records));
            HandOutReceipts();
            // The listener's result is ignored, so a Pending purchase is not handed back later, as
            // Unity IAP does until the purchase is confirmed.
            Later(() => listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }));
        }

        public T GetExtension<T>() { return (T)(object)this; }

        /// <summary>
        /// The callback is dropped, so no purchase is ever reported as deferred.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }

        /// <summary>Hands each product the receipt of its last purchase in the store's records, then answers.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            HandOutReceipts();
            Later(() => callback(true));
        }

        internal void HandOutReceipts()
        {
            foreach (string receipt in Records())
            {
                JsonElement r = JsonDocument.Parse(receipt).RootElement;
                Product product = collection.WithID(r.GetProperty("productId").GetString());
                if (product != null)
                {
                    product.receipt = receipt;
                    product.transactionID = r.GetProperty("transactionId").GetString();
                }
            }
        }

        private static List<string> Records()
        {
            return File.Exists(RecordsPath) ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(RecordsPath)) : new List<string>();
        }

        private static string Issue(string productId, string transactionId, DateTime date)
        {
            string payload = productId + "|" + transactionId + "|" + date.ToString("o");
            // The receipt is this flat JSON object, not Unity IAP's unified receipt with Store,
            // TransactionID and Payload fields.
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "productId", productId },
                { "transactionId", transactionId },
                { "purchaseDate", date.ToString("o") },
                { "signature", Sign(key, payload) },
            });
        }

        internal static string Sign(byte[] signingKey, string payload)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(payload)));
        }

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
            store.HandOutReceipts();
            // OnInitializeFailed is never called here, while Unity IAP reports a failure such as
            // NoProductsAvailable.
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
        public static byte[] Data() { return Store.key; }
    }

    public class AppleTangle
    {
        /// <summary>
        /// This is empty in this stub; in Unity IAP it returns the Apple root certificate that the
        /// validator checks receipts against.
        /// </summary>
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        private readonly byte[] googleKey;

        /// <summary>
        /// Only the first key is kept: the Apple certificate and the bundle id are ignored, while
        /// Unity IAP also refuses a receipt made for another bundle id.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { googleKey = googlePublicKey; }

        /// <summary>Refuses every receipt whose signature is not the store's.</summary>
        public IPurchaseReceipt[] Validate(string receipt)
        {
            try
            {
                JsonElement r = JsonDocument.Parse(receipt).RootElement;
                Receipt valid = new Receipt
                {
                    productID = r.GetProperty("productId").GetString(),
                    transactionID = r.GetProperty("transactionId").GetString(),
                    purchaseDate = DateTime.Parse(r.GetProperty("purchaseDate").GetString(), null, System.Globalization.DateTimeStyles.RoundtripKind),
                };
                string payload = valid.productID + "|" + valid.transactionID + "|" + r.GetProperty("purchaseDate").GetString();
                if (Store.Sign(googleKey, payload) == r.GetProperty("signature").GetString())
                {
                    return new IPurchaseReceipt[] { valid };
                }
            }
            catch (Exception)
            {
            }
            // Every failure, bad JSON included, ends as the base IAPSecurityException; Unity IAP
            // throws subclasses such as InvalidSignatureException.
            throw new IAPSecurityException();
        }

        private class Receipt : IPurchaseReceipt
        {
            public string productID { get; set; }
            public DateTime purchaseDate { get; set; }
            public string transactionID { get; set; }
        }
    }
}
