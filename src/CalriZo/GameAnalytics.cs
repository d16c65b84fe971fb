/*
 * Sends game events to Unity Analytics through one shared instance, reached as
 * GameAnalytics.Instance. Each method except the purchase and user-id calls packs its arguments
 * into a string-keyed dictionary and sends it as a custom event named after the category.
 * Real-money purchases go through Analytics.Transaction instead. The results that Analytics
 * returns are ignored, so a failed send makes no sound and raises nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace CalriZo
{
    public class GameAnalytics : SingletonMonoBehaviour<GameAnalytics>
    {
        public void LogScreen(string screen)
        {
            var param_dictionary = new Dictionary<string, object>
            {
                {"ScreenName", screen}
            };
            
            Analytics.CustomEvent("Screen", param_dictionary);
        }

        /// <summary>
        /// The url defaults to null, yet the Target key is still sent, so events without a link
        /// carry a null Target value.
        /// </summary>
        public void LogSocial(string network, string type, string url = null)
        {
            var param_dictionary = new Dictionary<string, object>
            {
                {"Network", network},
                {"Action", type},
                {"Target", url}
            };

            Analytics.CustomEvent("Social", param_dictionary);
        }

        public void LogEvent(string eventCategory, string eventAction)
        {
            var param_dictionary = new Dictionary<string, object>
            {
                {"EventAction", eventAction},
            };

            Analytics.CustomEvent(eventCategory, param_dictionary);
        }
        public void LogEvent(string eventCategory)
        {
            Analytics.CustomEvent(eventCategory);
        }
        /// <summary>
        /// The caller chooses the parameter key here; for example, the continue prompt sends
        /// category Continue with key continueCost and the cost as a string such as "5".
        /// </summary>
        public void LogEvent(string eventCategory, string eventName , string eventAction)
        {
            var param_dictionary = new Dictionary<string, object>
            {
                {eventName, eventAction},
            };

            Analytics.CustomEvent(eventCategory, param_dictionary);
        }
        public void LogEvent(string eventCategory, Vector3 position)
        {
            Analytics.CustomEvent(eventCategory, position);
        }

        public void LogVirtualPurchase(string source, string type, int price)
        {
            var param_dictionary = new Dictionary<string, object>
            {
                {"EventLabel", source},
                {"EventAction", type},
                {"EventValue", price}
            };

            Analytics.CustomEvent("VirtualPurchase", param_dictionary);
        }

        public void LogRealPurchase(string type, string currency, decimal price)
        {
            // Arguments are reordered for Transaction: type goes in as the product id, then price
            // as the amount, then the currency.
            Analytics.Transaction(type, price, currency);
        }

        public void SetUserId(string userId)
        {
            Analytics.SetUserId(userId);
        }
    }
}
