// Stand-in for Unity IAP (UnityEngine.Purchasing): products, the store controller and a fake store
// that answers every real-money purchase unpaid unless a test has called FakeStore.PayNext first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum AndroidStore
    {
        NotSpecified,
        GooglePlay,
        AmazonAppStore
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }

        // JSON: {"Store", "TransactionID", "Payload"}; Payload is a JSON string whose "json" is a
        // JSON string holding "purchaseToken".
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }

        public Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        public ProductCollection(IEnumerable<Product> products)
        {
            all = products.ToArray();
        }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return all.FirstOrDefault(p => p.definition.storeSpecificId == id);
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule
    {
        private static StandardPurchasingModule _instance;

        static StandardPurchasingModule()
        {
            Engine.Resetting += () => _instance = null;
        }

        public AndroidStore androidStore { get; set; } = AndroidStore.GooglePlay;

        public static StandardPurchasingModule Instance()
        {
            if (_instance == null)
                _instance = new StandardPurchasingModule();
            return _instance;
        }
    }

    // Host/test-facing: the only way a real-money purchase gets paid.
    public static class FakeStore
    {
        private static readonly List<string> _paid = new List<string>();
        internal static int transactions;

        // Owned non-consumables are kept in PlayerPrefs under this key (the store account), so a
        // new controller gives them their receipts again, as a real store restores them.
        internal const string OwnedKey = "FakeStore.owned";

        static FakeStore()
        {
            Engine.Resetting += () =>
            {
                _paid.Clear();
                transactions = 0;
            };
        }

        // The next purchase of this product is paid (once).
        public static void PayNext(string productId)
        {
            _paid.Add(productId);
        }

        internal static bool TakePayment(string productId)
        {
            return _paid.Remove(productId);
        }
    }

    // The store controller that IAPManager builds: reports paid purchases to `purchased` and
    // refused ones to `failed` (product, reason).
    public class FakeStoreController : IStoreController
    {
        private readonly Action<Product> _purchased;
        private readonly Action<Product, string> _failed;

        public ProductCollection products { get; private set; }
        public readonly List<Product> confirmed = new List<Product>();

        public FakeStoreController(IEnumerable<ProductDefinition> definitions, Action<Product> purchased,
            Action<Product, string> failed)
        {
            products = new ProductCollection(definitions.Select(d => new Product(d)));
            _purchased = purchased;
            _failed = failed;

            string owned = PlayerPrefs.GetString(FakeStore.OwnedKey, string.Empty);
            foreach (string id in owned.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Product p = products.WithID(id);
                if (p != null)
                    GiveReceipt(p);
            }
        }

        /// <summary>
        /// The purchased or failed callback runs before this returns, unlike Unity IAP, where a
        /// real store reports the result later.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            Product p = products.WithID(productId);
            if (p == null)
            {
                _failed(null, "ProductUnavailable");
                return;
            }

            if (!FakeStore.TakePayment(productId))
            {
                _failed(p, "PaymentDeclined");
                return;
            }

            GiveReceipt(p);
            if (p.definition.type != ProductType.Consumable)
            {
                string owned = PlayerPrefs.GetString(FakeStore.OwnedKey, string.Empty);
                if (!owned.Split(',').Contains(productId))
                {
                    PlayerPrefs.SetString(FakeStore.OwnedKey, owned.Length == 0 ? productId : owned + "," + productId);
                    PlayerPrefs.Save();
                }
            }
            _purchased(p);
        }

        /// <summary>
        /// This only records the product; Unity IAP also finishes the pending transaction with the
        /// store.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null && !confirmed.Contains(product))
                confirmed.Add(product);
        }

        private static readonly System.Text.Json.JsonSerializerOptions _json = new System.Text.Json.JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static void GiveReceipt(Product p)
        {
            FakeStore.transactions++;
            string token = "token-" + p.definition.storeSpecificId + "-" + FakeStore.transactions;
            p.transactionID = "GPA.fake-" + FakeStore.transactions;

            string inner = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "orderId", p.transactionID },
                { "productId", p.definition.storeSpecificId },
                { "purchaseToken", token }
            }, _json);
            // The signature is empty, unlike a real Google Play receipt, which is signed.
            string payload = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "json", inner },
                { "signature", string.Empty }
            }, _json);
            p.receipt = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", p.transactionID },
                { "Payload", payload }
            }, _json);
        }
    }
}
