/*
 * Static helpers that price and pay for items in virtual currency, reading an item's price list
 * from IAPManager and balances from DBManager's currency table. The id-based lookups consider only
 * price entries whose currency exists in that table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SIS
{
    public class SelriniaDBManager : DBManager
    {
        public static bool VerifyVirtualPurchaseById(string id)
        {
            IAPObject iapObject = IAPManager.GetIAPObject(id);

            return VerifyVirtualPurchase(iapObject);
        }

        /// <summary>
        /// Returns the amount of the first price entry in a known currency, or -1 if there is none;
        /// with prices [gems 5, credits 3] and only credits known, the result is 3.
        /// </summary>
        public static int GetVirtualPriceById(string id)
        {
            IAPObject iapObject = IAPManager.GetIAPObject(id);
            for (int i = 0; i < iapObject.virtualPrice.Count; i++)
            {
                IAPCurrency priceData = iapObject.virtualPrice[i];

                Dictionary<string, int> currencies = DBManager.GetCurrencies();
                if (currencies.ContainsKey(priceData.name))
                {
                    return priceData.amount;
                }
            }

            return -1;
        }

        /// <summary>
        /// Fails if any known currency's price exceeds its balance: with a balance of 10 and a
        /// price of 12 it returns false. An empty price list returns true.
        /// </summary>
        public static bool CanAffordPurchaseById(string id)
        {
            IAPObject iapObject = IAPManager.GetIAPObject(id);
            for (int i = 0; i < iapObject.virtualPrice.Count; i++)
            {
                IAPCurrency priceData = iapObject.virtualPrice[i];

                Dictionary<string, int> currencies = DBManager.GetCurrencies();
                if (currencies.ContainsKey(priceData.name))
                {
                    if (priceData.amount > currencies[priceData.name])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The balance check applies only to a currency already in the table; on success the price
        /// is subtracted directly from the stored game data.
        /// </summary>
        public static bool SpendCurrency(string currency, int price)
        {
            Dictionary<string, int> currencies = DBManager.GetCurrencies();
            if (currencies.ContainsKey(currency))
            {
                if (price > currencies[currency])
                {
                    return false;
                }
            }

            DBManager.instance.gameData[currencyKey][currency].AsInt -= price;

            return true;
        }
    }
}
