// Stand-in for the SIS kit's shop UI: ShopManager fills item containers from the catalog at Start,
// IAPItem is the shop item prefab's script.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SIS
{
    // One container of the shop: every catalog product of `category` gets a copy of `prefab`
    // under `parent`.
    [Serializable]
    public class ShopContainer
    {
        public string category;
        public Transform parent;
        public IAPItem prefab;
    }

    public class ShopManager : MonoBehaviour
    {
        public List<ShopContainer> containers = new List<ShopContainer>();
        // Optional message window and its label, for ShowMessage.
        public GameObject messageWindow;
        public Text messageText;

        private static ShopManager _instance;
        private readonly Dictionary<string, IAPItem> _items = new Dictionary<string, IAPItem>();

        static ShopManager()
        {
            Engine.Resetting += () => _instance = null;
        }

        private void Awake()
        {
            _instance = this;
        }

        private void Start()
        {
            foreach (ShopContainer container in containers)
            {
                foreach (IAPObject obj in IAPManager.Catalog)
                {
                    if (obj.category != container.category)
                        continue;

                    IAPItem item = Instantiate(container.prefab, container.parent, false);
                    item.gameObject.name = obj.id;
                    item.Init(obj);
                    if (DBManager.isPurchased(obj.id))
                        item.Purchased(true);
                    _items[obj.id] = item;
                }
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        public static ShopManager GetInstance()
        {
            return _instance;
        }

        public static IAPItem GetIAPItem(string id)
        {
            IAPItem item;
            if (_instance == null || !_instance._items.TryGetValue(id, out item))
                return null;
            return item;
        }

        public static void RefreshAll()
        {
            if (_instance == null)
                return;
            foreach (KeyValuePair<string, IAPItem> pair in _instance._items)
            {
                if (pair.Value == null)
                    continue;
                pair.Value.Refresh(IAPManager.GetIAPObject(pair.Key));
                pair.Value.Purchased(DBManager.isPurchased(pair.Key));
            }
        }

        public static void ShowMessage(string text)
        {
            Engine.Print("Shop message: " + text);
            if (_instance == null)
                return;
            if (_instance.messageText != null)
                _instance.messageText.text = text;
            if (_instance.messageWindow != null)
                _instance.messageWindow.SetActive(true);
        }
    }

    public class IAPItem : MonoBehaviour
    {
        public string productId;
        // The item's description label; the other labels and objects are optional.
        public Text description;
        public Text title;
        public Text price;
        // Shown while the item can be bought / once it is owned.
        public GameObject buyButton;
        public GameObject sold;

        private bool _purchased;

        // Sets the id and the labels (without calling Refresh, which subclasses extend).
        public virtual void Init(IAPObject obj)
        {
            productId = obj.id;
            SetLabels(obj);
        }

        public virtual void Refresh(IAPObject obj)
        {
            SetLabels(obj);
        }

        public void Purchased(bool state)
        {
            _purchased = state;
            if (buyButton != null)
                buyButton.SetActive(!state);
            if (sold != null)
                sold.SetActive(state);
        }

        // The buy button.
        public void Purchase()
        {
            IAPManager.PurchaseProduct(productId);
        }

        private void SetLabels(IAPObject obj)
        {
            if (obj == null)
                return;
            if (description != null)
                description.text = obj.description;
            if (title != null)
                title.text = obj.title;
            if (price != null)
                price.text = PriceText(obj);
        }

        private static string PriceText(IAPObject obj)
        {
            if (!obj.isVirtual)
                return obj.realPrice;
            if (obj.isFree)
                return "Free";
            List<string> parts = new List<string>();
            foreach (IAPCurrency cur in obj.virtualPrice)
            {
                if (cur.amount > 0)
                    parts.Add(cur.amount + " " + cur.name);
            }
            return parts.Count == 0 ? "Free" : string.Join(", ", parts);
        }
    }
}
