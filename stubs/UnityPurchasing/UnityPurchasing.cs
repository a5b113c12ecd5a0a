// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that answers unpaid, every purchase fails, unless a test sets StandardPurchasingModule.TestStorePays.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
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

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }

        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString)
        {
            localizedPriceString = priceString;
        }

        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        public string transactionID { get; internal set; }

        public bool hasReceipt
        {
            get { return transactionID != null; }
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_products;

        internal ProductCollection(List<Product> products)
        {
            m_products = products;
        }

        public Product[] all
        {
            get { return m_products.ToArray(); }
        }

        public Product WithID(string id)
        {
            return m_products.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule m_instance;

        /// <summary>
        /// Test hook: false (the default) makes the store decline every payment; a test sets it to
        /// true to have purchases paid.
        /// </summary>
        public static bool TestStorePays { get; set; }

        public static StandardPurchasingModule Instance()
        {
            if (m_instance == null)
            {
                m_instance = new StandardPurchasingModule();
            }
            return m_instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // This stub ignores every module passed in; in Unity IAP the modules decide which
            // stores the builder configures.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (m_products.Exists(p => p.id == id))
            {
                throw new ArgumentException("Duplicate product id: " + id);
            }
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }

        internal List<ProductDefinition> Definitions
        {
            get { return m_products; }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers at once: OnInitialized with every configured product, or OnInitializeFailed
        /// when none is configured.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Definitions.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(new LocalStore(listener, builder.Definitions), new LocalExtensions());
        }

        private class LocalExtensions : IExtensionProvider
        {
        }

        private class LocalStore : IStoreController
        {
            private readonly IStoreListener m_listener;
            private readonly List<Product> m_products = new List<Product>();
            private Product m_pending;
            private int m_transactions;

            public LocalStore(IStoreListener listener, List<ProductDefinition> definitions)
            {
                m_listener = listener;
                foreach (ProductDefinition definition in definitions)
                {
                    // Every product gets the same fixed price string in this stub, whereas Unity
                    // IAP fills product metadata from the store's answer.
                    m_products.Add(new Product(definition, new ProductMetadata("$0.01")));
                }
                products = new ProductCollection(m_products);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (product == null || !m_products.Contains(product))
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (m_pending != null)
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                    return;
                }
                if (product.definition.type == ProductType.NonConsumable && product.hasReceipt)
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
                    return;
                }
                if (!StandardPurchasingModule.TestStorePays)
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "local-transaction-" + (++m_transactions);
                m_pending = product;
                // This stub calls ProcessPurchase inside InitiatePurchase, before InitiatePurchase
                // returns; in Unity IAP the store answers later through the listener.
                if (m_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                {
                    ConfirmPendingPurchase(product);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (m_pending == product)
                {
                    m_pending = null;
                }
                if (product != null && product.definition.type == ProductType.Consumable)
                {
                    product.transactionID = null;
                }
            }
        }
    }
}
