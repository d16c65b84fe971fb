// Stand-in for the SIS kit's DBManager: funds, purchases and player data kept as one JSON string
// in PlayerPrefs.
using System.Collections.Generic;
using UnityEngine;
using SIS.SimpleJSON;

namespace SIS
{
    public class DBManager : MonoBehaviour
    {
        public static DBManager instance;

        public const string prefsKey = "SIS.data";
        public const string currencyKey = "Currency";
        public const string purchaseKey = "Purchase";
        public const string playerKey = "Player";

        // {"Currency": {name: amount}, "Purchase": {id: count}, "Player": {key: value}}
        public JSONNode gameData;

        static DBManager()
        {
            Engine.Resetting += () => instance = null;
        }

        protected virtual void Awake()
        {
            instance = this;
            Load();
        }

        protected virtual void OnApplicationPause(bool paused)
        {
            if (paused)
                Save();
        }

        protected virtual void OnApplicationQuit()
        {
            Save();
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        private void Load()
        {
            gameData = JSON.Parse(PlayerPrefs.GetString(prefsKey, string.Empty));
            if (!(gameData is JSONClass))
                gameData = new JSONClass();
            foreach (string key in new[] { currencyKey, purchaseKey, playerKey })
            {
                if (!(gameData[key] is JSONClass))
                    gameData.Add(key, new JSONClass());
            }

            foreach (IAPCurrency cur in IAPManager.CatalogCurrencies)
            {
                if (gameData[currencyKey][cur.name] == null)
                    gameData[currencyKey].Add(cur.name, new JSONData(cur.amount));
            }

            foreach (IAPObject obj in IAPManager.Catalog)
            {
                if (obj.isFree && gameData[purchaseKey][obj.id] == null)
                    gameData[purchaseKey].Add(obj.id, new JSONData(1));
            }
            Save();
        }

        private void Save()
        {
            PlayerPrefs.SetString(prefsKey, gameData.ToString());
            PlayerPrefs.Save();
        }

        private static JSONNode Section(string key)
        {
            return instance.gameData[key];
        }

        private static int Read(string section, string key)
        {
            JSONNode node = Section(section)[key];
            return node == null ? 0 : node.AsInt;
        }

        private static void Write(string section, string key, int value)
        {
            Section(section).Add(key, new JSONData(value));
            instance.Save();
        }

        public static int GetFunds(string currency)
        {
            return Read(currencyKey, currency);
        }

        public static void IncreaseFunds(string currency, int amount)
        {
            Write(currencyKey, currency, GetFunds(currency) + amount);
        }

        public static Dictionary<string, int> GetCurrencies()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            JSONClass currencies = (JSONClass)Section(currencyKey);
            foreach (string key in currencies.Keys)
                result[key] = currencies[key].AsInt;
            return result;
        }

        public static bool isPurchased(string id)
        {
            return GetPurchase(id) > 0;
        }

        public static int GetPurchase(string id)
        {
            return Read(purchaseKey, id);
        }

        public static void SetPurchase(string id)
        {
            Write(purchaseKey, id, 1);
        }

        public static void RemovePurchase(string id)
        {
            Section(purchaseKey).Remove(id);
            instance.Save();
        }

        public static int GetPlayerData(string key)
        {
            return Read(playerKey, key);
        }

        public static void IncreasePlayerData(string key, int value)
        {
            Write(playerKey, key, GetPlayerData(key) + value);
        }

        public static bool isRequirementMet(IAPRequirement req)
        {
            if (req == null)
                return true;
            for (int i = 0; i < req.keys.Count; i++)
            {
                if (GetPlayerData(req.keys[i]) < req.targets[i])
                    return false;
            }
            return true;
        }

        // Pays every currency of the object's virtual price when all are affordable, then records
        // the purchase.
        public static bool VerifyVirtualPurchase(IAPObject obj)
        {
            foreach (IAPCurrency price in obj.virtualPrice)
            {
                if (GetFunds(price.name) < price.amount)
                    return false;
            }

            foreach (IAPCurrency price in obj.virtualPrice)
            {
                JSONNode node = Section(currencyKey)[price.name];
                if (node == null)
                    Section(currencyKey).Add(price.name, new JSONData(-price.amount));
                else
                    node.AsInt -= price.amount;
            }
            SetPurchase(obj.id);
            return true;
        }
    }
}
