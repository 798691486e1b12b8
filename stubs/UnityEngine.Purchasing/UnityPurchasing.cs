// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): initialises with the configured products; a purchase fails (unpaid) unless a test sets TestPurchasesPay.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        /// <summary>
        /// Only Pending exists here; Unity's enum also has Complete, which finishes the purchase at
        /// once.
        /// </summary>
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class ProductDefinition
    {
        public string id { get; }
        private readonly ProductType type;

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    // There is no store to ask, so every product shows the price the engine's own test store shows.
    public class ProductMetadata
    {
        public decimal localizedPrice { get; } = 0.01m;
        public string localizedPriceString { get; } = "$0.01";
        public string isoCurrencyCode { get; } = "USD";
        public string localizedTitle { get; }
        public string localizedDescription { get; } = string.Empty;

        internal ProductMetadata(string title)
        {
            localizedTitle = title;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here for every product; in Unity it reflects whether the store offers the
        /// product for sale.
        /// </summary>
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        public string receipt { get; private set; }
        public string transactionID { get; private set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata(definition.id);
        }

        // A receipt in the engine's unified layout, with a store payload holding the purchase token.
        internal void Pay(string transaction)
        {
            transactionID = transaction;
            string json = JsonConvert.SerializeObject(new { orderId = transaction, productId = definition.id, purchaseToken = transaction });
            string payload = JsonConvert.SerializeObject(new { json, signature = string.Empty });
            receipt = JsonConvert.SerializeObject(new { Store = "fake", TransactionID = transaction, Payload = payload });
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            // The module argument is ignored and each call gives a new empty builder; Unity
            // configures its stores from the modules given.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Only a test's own code sets this; while false every purchase fails as unpaid.
        public static bool TestPurchasesPay;

        private static int transactions;

        // An engine reset starts the game as a fresh process does: purchases unpaid again.
        static UnityPurchasing() => Engine.Resetting += () =>
        {
            TestPurchasesPay = false;
            transactions = 0;
        };

        // The store answers on the next frame.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreController controller = new StoreController(listener, builder.products.Select(d => new Product(d)).ToArray());
            AsyncOperation operation = new AsyncOperation();
            operation.step = () =>
            {
                // Initialisation always succeeds here and OnInitializeFailed is never called;
                // Unity calls it when purchasing is unavailable or no product can be bought.
                listener.OnInitialized(controller, controller);
                return true;
            };
            Engine.operations.Add(operation);
        }

        private sealed class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public ProductCollection products { get; }

            public StoreController(IStoreListener listener, Product[] products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public void InitiatePurchase(Product product)
            {
                if (!TestPurchasesPay)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.Pay("T" + (++transactions));
                // Here the purchase completes inside InitiatePurchase and the returned result is
                // dropped; in Unity ProcessPurchase comes later, and a Pending result keeps the
                // transaction open until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
