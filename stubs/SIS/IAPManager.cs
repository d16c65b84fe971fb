// Stand-in for the SIS kit's IAPManager: reads the catalog (Resources "Catalog"), builds the store
// controller from its real-money products, buys virtual products with credits and raises the
// purchase events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using SIS.SimpleJSON;

namespace SIS
{
    public class IAPManager : MonoBehaviour
    {
        public static event Action<string> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;
        public static bool isDebug;
        public static IStoreController controller;

        private static IAPManager _instance;
        private static List<IAPObject> _catalog;
        private static List<IAPCurrency> _currencies;

        static IAPManager()
        {
            Engine.Resetting += () =>
            {
                purchaseSucceededEvent = null;
                purchaseFailedEvent = null;
                isDebug = false;
                controller = null;
                _instance = null;
                _catalog = null;
                _currencies = null;
            };
        }

        internal static List<IAPObject> Catalog
        {
            get
            {
                LoadCatalog();
                return _catalog;
            }
        }

        internal static List<IAPCurrency> CatalogCurrencies
        {
            get
            {
                LoadCatalog();
                return _currencies;
            }
        }

        // Read once per world, by whichever of IAPManager or DBManager wakes first.
        private static void LoadCatalog()
        {
            if (_catalog != null)
                return;
            _catalog = new List<IAPObject>();
            _currencies = new List<IAPCurrency>();

            TextAsset asset = Resources.Load<TextAsset>("Catalog");
            if (asset == null)
            {
                Debug.LogWarning("IAPManager: no Catalog in Resources.");
                return;
            }

            JSONNode root = JSON.Parse(asset.text);
            JSONArray currencies = root["currencies"].AsArray;
            for (int i = 0; i < currencies.Count; i++)
                _currencies.Add(new IAPCurrency { name = currencies[i]["name"], amount = currencies[i]["amount"].AsInt });
            JSONArray products = root["products"].AsArray;
            for (int i = 0; i < products.Count; i++)
                _catalog.Add(IAPObject.FromJson(products[i]));
        }

        private void Awake()
        {
            _instance = this;
            LoadCatalog();
            IEnumerable<ProductDefinition> defs = _catalog
                .Where(o => !o.isVirtual)
                .Select(o => new ProductDefinition(o.id, o.id, o.type));
            // The controller is ready as soon as Awake runs. Unity IAP hands it over later, in
            // OnInitialized after UnityPurchasing.Initialize.
            controller = new FakeStoreController(defs, OnStorePurchased, OnStoreFailed);
        }

        private void Start()
        {
            ReceiptValidator validator = FindObjectOfType<ReceiptValidator>();
            if (validator != null && validator.shouldValidate(VerificationType.onStart))
                validator.Validate();
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        public static IAPManager GetInstance()
        {
            return _instance;
        }

        public static IAPObject GetIAPObject(string id)
        {
            return Catalog.FirstOrDefault(o => o.id == id);
        }

        // Buys a product: virtual ones from the player's funds, real-money ones through the store.
        public static void PurchaseProduct(string id)
        {
            IAPObject obj = GetIAPObject(id);
            if (obj == null)
            {
                Failed("Product not found: " + id);
                return;
            }

            if (!obj.isVirtual)
            {
                controller.InitiatePurchase(id);
                return;
            }

            if (obj.type != ProductType.Consumable && DBManager.isPurchased(id))
            {
                Failed("Already purchased.");
                return;
            }

            if (!DBManager.isRequirementMet(obj.req))
            {
                Failed("This item is still locked.");
                return;
            }

            if (!DBManager.VerifyVirtualPurchase(obj))
            {
                Failed("Insufficient funds.");
                return;
            }

            MarkItem(id, true);
            Succeeded(id);
        }

        // Grants a paid real-money product: a credit pack adds its credits (virtualPrice), anything
        // else is recorded as purchased.
        public void PurchaseVerified(string id)
        {
            IAPObject obj = GetIAPObject(id);
            if (obj == null)
                return;

            if (obj.type == ProductType.Consumable)
            {
                foreach (IAPCurrency cur in obj.virtualPrice)
                    DBManager.IncreaseFunds(cur.name, cur.amount);
            }
            else
            {
                DBManager.SetPurchase(id);
                MarkItem(id, true);
            }
            Succeeded(id);
        }

        private void OnStorePurchased(Product p)
        {
            if (isDebug)
                Debug.Log("IAPManager: store purchase of " + p.definition.id);

            ReceiptValidator validator = FindObjectOfType<ReceiptValidator>();
            if (validator != null && validator.shouldValidate(VerificationType.onPurchase))
            {
                validator.Validate(p);
                return;
            }

            controller.ConfirmPendingPurchase(p);
            PurchaseVerified(p.definition.id);
        }

        private void OnStoreFailed(Product p, string reason)
        {
            Failed("Purchase failed: " + reason);
        }

        private static void MarkItem(string id, bool purchased)
        {
            IAPItem item = ShopManager.GetIAPItem(id);
            if (item != null)
                item.Purchased(purchased);
        }

        private static void Succeeded(string id)
        {
            if (purchaseSucceededEvent != null)
                purchaseSucceededEvent(id);
        }

        private static void Failed(string message)
        {
            if (isDebug)
                Debug.Log("IAPManager: " + message);
            if (purchaseFailedEvent != null)
                purchaseFailedEvent(message);
        }
    }
}
