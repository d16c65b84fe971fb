/*
 * Reacts to in-app purchase results from IAPManager's static events. It subscribes while the
 * component is enabled, turns a successful product id into a shop message and side effect, and
 * forwards failure text to the shop. Messages appear only when a ShopManager instance exists, and
 * each success ends by asking GameManager to refresh the displayed credit.
 */
using UnityEngine;
using SIS;

namespace CalriZo
{
    public class SelriniaIAPListener : MonoBehaviour
    {

        void OnEnable()
        {
            // Subscribing here and removing the same handlers in OnDisable keeps a disabled or
            // destroyed listener off the static events and stops handlers stacking up on each
            // re-enable.
            IAPManager.purchaseSucceededEvent += SelriniaHandleSuccessfulPurchase;
            IAPManager.purchaseFailedEvent += SelriniaHandleFailedPurchase;
        }

        void OnDisable()
        {
            IAPManager.purchaseSucceededEvent -= SelriniaHandleSuccessfulPurchase;
            IAPManager.purchaseFailedEvent -= SelriniaHandleFailedPurchase;
        }

        public void SelriniaHandleSuccessfulPurchase(string id)
        {
            AudioController.Play("CollectLoads");
   
            if (IAPManager.isDebug)
                Debug.Log("HandleSuccessfulPurchase: " + id);
   
            IAPObject iapObject = IAPManager.GetIAPObject(id);

            switch (id)
            {
                // Credit packs report the amount of their first virtual price entry; a pack whose
                // first entry is 100 shows "100 credits were added!".
                case "com.selrinia.looper.creditpack1":
                case "com.selrinia.looper.creditpack2":
                case "com.selrinia.looper.creditpack3":
                case "com.selrinia.looper.creditpack4":

                    ShowMessage(string.Format("{0} credits were added!", iapObject.virtualPrice[0].amount));
                    break;
                case "com.selrinia.looper.removeads":
                    AdManager.Instance.RemoveAds();
                    ShowMessage("Ads disabled!");
                    break;
                case "restore":
                    ShowMessage("Restored transactions!");
                    break;
            }

            // Runs for every id, including ones with no matching case, which show no message.
            GameManager.Instance.RefreshCredit();
        }

        void ShowMessage(string text)
        {
            if (ShopManager.GetInstance())
            {
                ShopManager.ShowMessage(text);
            }

        }

        void SelriniaHandleFailedPurchase(string error)
        {
            if (ShopManager.GetInstance())
                ShopManager.ShowMessage(error);
        }
    }
}
