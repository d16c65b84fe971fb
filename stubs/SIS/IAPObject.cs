// Stand-in for the SIS kit's product data: IAPObject, IAPCurrency, IAPRequirement, read from the
// catalog file src/Resources/Catalog.json.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using SIS.SimpleJSON;

namespace SIS
{
    [Serializable]
    public class IAPCurrency
    {
        public string name;
        public int amount;
    }

    // Pairs of a player-data key and the value it must reach; an empty requirement is met.
    [Serializable]
    public class IAPRequirement
    {
        public List<string> keys = new List<string>();
        public List<int> targets = new List<int>();
    }

    [Serializable]
    public class IAPObject
    {
        public string id;
        public string title;
        public string description;
        public string category;
        public ProductType type;
        // Real-money products: the price shown. Virtual ones are paid with virtualPrice.
        public string realPrice;
        // Virtual products: the price. Real-money credit packs: the currency they give.
        public List<IAPCurrency> virtualPrice = new List<IAPCurrency>();
        public IAPRequirement req = new IAPRequirement();
        public bool isVirtual;
        // Owned from the start.
        public bool isFree;

        internal static IAPObject FromJson(JSONNode n)
        {
            IAPObject obj = new IAPObject();
            obj.id = n["id"];
            obj.title = Text(n, "title");
            obj.description = Text(n, "description");
            obj.category = Text(n, "category");
            obj.realPrice = Text(n, "realPrice");
            if (n["type"] != null)
                obj.type = (ProductType)Enum.Parse(typeof(ProductType), n["type"], true);
            obj.isVirtual = n["isVirtual"] != null && n["isVirtual"].AsBool;
            obj.isFree = n["isFree"] != null && n["isFree"].AsBool;

            JSONArray prices = n["virtualPrice"] != null ? n["virtualPrice"].AsArray : new JSONArray();
            for (int i = 0; i < prices.Count; i++)
                obj.virtualPrice.Add(new IAPCurrency { name = prices[i]["name"], amount = prices[i]["amount"].AsInt });

            JSONArray reqs = n["requirement"] != null ? n["requirement"].AsArray : new JSONArray();
            for (int i = 0; i < reqs.Count; i++)
            {
                obj.req.keys.Add(reqs[i]["key"]);
                obj.req.targets.Add(reqs[i]["target"].AsInt);
            }
            return obj;
        }

        private static string Text(JSONNode n, string key)
        {
            JSONNode v = n[key];
            return (object)v == null ? string.Empty : v.Value;
        }
    }
}
