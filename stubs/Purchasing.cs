// Stand-in for the in-app billing service and its receipt validator, written for this project: purchases answer
// unpaid unless a test sets StandInStore.nextReceipt; only receipts signed in-process for this app validate.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing {
    public enum ProductType { Consumable }
    public enum InitializationFailureReason { }
    public enum PurchaseFailureReason { Unknown, ExistingPurchasePending, PaymentDeclined, ProductUnavailable, SignatureInvalid }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }
    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }
    public interface IExtensionProvider { }
    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public class IDs {
        public readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, string store) => byStore[store] = id;
    }

    public class ProductDefinition {
        public string id;
    }
    public class ProductMetadata { public string localizedPriceString; }
    public class Product {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool availableToPurchase;
        public string receipt;
    }
    public class ProductCollection {
        readonly List<Product> list;
        public ProductCollection(List<Product> list) { this.list = list; }
        public Product WithID(string id) => list.Find(p => p.definition.id == id);
    }
    public class PurchaseEventArgs {
        public Product purchasedProduct;
        public PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder : IGooglePlayConfiguration {
        internal readonly List<Product> products = new List<Product>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public T Configure<T>() where T : IStoreConfiguration => (T)(object)this;
        void IGooglePlayConfiguration.SetPublicKey(string key) { }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
            // Prices here are fixed strings picked by the product's position and repeat after
            // five, so the sixth product again shows $0.99; the store IDs are ignored, while the
            // real store reads both from its listings.
            string[] prices = { "$0.99", "$2.99", "$4.99", "$9.99", "$19.99" };
            products.Add(new Product {
                definition = new ProductDefinition { id = id },
                metadata = new ProductMetadata { localizedPriceString = prices[products.Count % prices.Length] },
                availableToPurchase = true
            });
            return this;
        }
    }

    public static class UnityPurchasing {
        /// <summary>
        /// Initialization finishes inside this call and never fails, whereas the real service
        /// reports it asynchronously and may call OnInitializeFailed.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) =>
            listener.OnInitialized(new StandInStore(listener, builder.products), new StandInStore.Extensions());
    }

    // The stand-in store. Each purchase answers unpaid (PaymentDeclined), unless a test has set
    // nextReceipt: then that one purchase is paid with it, and nextReceipt resets.
    public class StandInStore : IStoreController {
        internal class Extensions : IExtensionProvider { }

        public static string nextReceipt;
        internal static readonly byte[] secret = RandomNumberGenerator.GetBytes(32);

        readonly IStoreListener listener;
        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, List<Product> list) {
            this.listener = listener;
            products = new ProductCollection(list);
        }

        // A receipt signed by this process's store; the validator accepts it only for its own bundle id.
        public static string Receipt(string productId, string bundleId) {
            string body = bundleId + "|" + productId + "|" + Guid.NewGuid().ToString("N");
            return body + "|" + Sign(body);
        }

        internal static string Sign(string body) => Convert.ToBase64String(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(body)));

        public void InitiatePurchase(string productId) {
            Product product = products.WithID(productId);
            string receipt = nextReceipt;
            nextReceipt = null;
            if (product == null || !product.availableToPurchase) {
                Debug.Log("Store: " + productId + " unavailable");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            } else if (receipt == null) {
                Debug.Log("Store: purchase of " + productId + " declined (unpaid)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            } else {
                Debug.Log("Store: purchase of " + productId + " paid");
                product.receipt = receipt;
                // The result of ProcessPurchase is dropped, so a purchase answered Pending is
                // never delivered again, as the real service would do.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security {
    public class IAPSecurityException : Exception {
        public IAPSecurityException(string message) : base(message) { }
    }

    // No store keys are shipped with this project.
    public static class GooglePlayTangle { public static byte[] Data() => Array.Empty<byte>(); }
    public static class AppleTangle { public static byte[] Data() => Array.Empty<byte>(); }

    public class CrossPlatformValidator {
        readonly string bundleId;

        /// <summary>
        /// Both key arguments are ignored; receipts are checked only against this process's own
        /// secret.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string bundleId) {
            this.bundleId = bundleId;
        }

        /// <summary>
        /// Returns nothing, unlike the real validator, which returns the parsed purchase receipts.
        /// </summary>
        public void Validate(string receipt) {
            string[] parts = (receipt ?? "").Split('|');
            if (parts.Length != 4)
                throw new IAPSecurityException("malformed receipt");
            string body = parts[0] + "|" + parts[1] + "|" + parts[2];
            byte[] given, wanted = Convert.FromBase64String(StandInStore.Sign(body));
            try { given = Convert.FromBase64String(parts[3]); } catch (FormatException) { given = Array.Empty<byte>(); }
            if (!CryptographicOperations.FixedTimeEquals(given, wanted))
                throw new IAPSecurityException("bad signature");
            if (parts[0] != bundleId)
                throw new IAPSecurityException("receipt for another app: " + parts[0]);
        }
    }
}
