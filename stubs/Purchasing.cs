// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. It initialises, knows the products it
// is given, and InitiatePurchase ends in OnPurchaseFailed; only a test's own call (MarkPaid, SetPrice) may mark a
// product paid or give prices.
using System;
using System.Collections.Generic;
using System.Linq;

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

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId => id;
        public ProductType type { get; }
        public override bool Equals(object o) => o is ProductDefinition d && d.id == id;
        public override int GetHashCode() => id.GetHashCode();
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = string.Empty;
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true in this stub, unlike Unity IAP, where the store decides.
        /// </summary>
        public bool availableToPurchase => true;
    }

    public class ProductCollection
    {
        internal readonly List<Product> products = new List<Product>();

        public Product[] all => products.ToArray();
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);

        internal void Add(ProductDefinition definition)
        {
            if (WithID(definition.id) == null) products.Add(new Product(definition));
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; }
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
        void InitiatePurchase(Product product);
        void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    /// <summary>The store of the stand-in. Everything it is asked to sell ends unpaid.</summary>
    public class UnityPurchasing : IStoreController, IExtensionProvider
    {
        public static UnityPurchasing Store { get; private set; }
        private readonly IStoreListener listener;
        private readonly HashSet<string> paid = new HashSet<string>();
        private readonly HashSet<string> owned = new HashSet<string>();
        private readonly Dictionary<string, string> prices = new Dictionary<string, string>();

        private UnityPurchasing(IStoreListener listener)
        {
            this.listener = listener;
        }

        public ProductCollection products { get; } = new ProductCollection();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store = new UnityPurchasing(listener);
            builder.products.ForEach(Store.products.Add);
            Host.Print("store: initialized with " + string.Join(", ", builder.products.Select(p => p.id)));
            // Called before Initialize returns in this stub. Unity IAP answers asynchronously.
            listener.OnInitialized(Store, Store);
        }

        /// <summary>Only a test calls this: the next purchase of the product is paid.</summary>
        public void MarkPaid(string productId) => paid.Add(productId);

        /// <summary>Only a test calls this: the product was bought before, so buying it again is a duplicate transaction.</summary>
        public void MarkOwned(string productId) => owned.Add(productId);

        /// <summary>Only a test calls this: the price the store gives for the product.</summary>
        public void SetPrice(string productId, string price) => prices[productId] = price;

        public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            foreach (ProductDefinition d in additionalProducts) products.Add(d);
            foreach (Product p in products.products)
            {
                p.metadata.localizedPriceString = prices.TryGetValue(p.definition.id, out string price) ? price : string.Empty;
            }
            successCallback();
        }

        public void InitiatePurchase(Product product)
        {
            Host.Print("store: purchase of " + product.definition.id + (paid.Contains(product.definition.id) ? " paid" : " not paid"));
            if (paid.Remove(product.definition.id))
            {
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                listener.OnPurchaseFailed(product, owned.Contains(product.definition.id) ? PurchaseFailureReason.DuplicateTransaction : PurchaseFailureReason.PaymentDeclined);
            }
        }

        /// <summary>
        /// Always null in this stub, unlike Unity IAP, which gives the platform's extension.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension => default;
    }
}
