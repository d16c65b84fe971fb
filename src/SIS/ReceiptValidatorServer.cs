/*
 * Checks store receipts against a remote server and reconciles local purchase records with its
 * answer. Validate(Product) gathers one product, or every non-consumable with an IAPObject, clears
 * local ownership of those without a receipt and packs the rest into a JSON request.
 * Validate(string) adds the store name and starts WaitForRequest, which posts to serverUrl. The
 * response decides, for each requested product, whether IAPManager reports it verified or a stored
 * purchase is revoked. Pending purchases are confirmed in both cases.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine.Purchasing;

using SIS;
using SIS.SimpleJSON;

namespace SIS
{
public class ReceiptValidatorServer : ReceiptValidator
{

	public string serverUrl;

	private WWW request;

	public override bool shouldValidate(VerificationType verificationType)
	{
        // Android stores other than Google Play are never validated, whatever verificationType
        // says.
        if (Application.platform == RuntimePlatform.Android && StandardPurchasingModule.Instance().androidStore != AndroidStore.GooglePlay)
            return false;

		if (this.verificationType == verificationType || this.verificationType == VerificationType.both)
			return true;
		else
			return false;
	}

	public override void Validate(Product p = null)
	{

		Product[] pArray = new Product[]{ p };
		if (p == null)
		{
			// A null p means every non-consumable known to IAPManager, so owned items that now
			// lack receipts are revoked below.
			pArray = IAPManager.controller.products.all.Where(x => x.definition.type != ProductType.Consumable && IAPManager.GetIAPObject(x.definition.id) != null).Distinct().ToArray();
		}
		
		JSONNode content = new JSONClass();
		JSONArray inapps = new JSONArray(); 
		
		content.Add("bundle_id", Application.identifier);
		for (int i = 0; i < pArray.Length; i++)
		{
			if (pArray[i] == null)
				continue;
	
			if (!pArray[i].hasReceipt)
			{
				IAPItem item = null;
				if (ShopManager.GetInstance())
				{
					item = ShopManager.GetIAPItem(pArray[i].definition.id);
				}
	
				if (item)
					item.Purchased(false);
				
				DBManager.RemovePurchase(pArray[i].definition.id);
			}
			else
			{
				JSONNode node = new JSONClass();
				node.Add("product_id", pArray[i].definition.storeSpecificId);
				if (pArray[i].definition.type == ProductType.Subscription)
				{
					node.Add("subscription", bool.TrueString);
				}
	
				// The token sits three levels deep, each level a JSON string inside the previous
				// one: receipt, then its Payload, then that payload's json, which holds
				// purchaseToken.
				Hashtable mainJSON = (Hashtable)MiniJson.JsonDecode(pArray[i].receipt);
				Hashtable payloadJSON = (Hashtable)MiniJson.JsonDecode(mainJSON["Payload"] as string);
				Hashtable json = (Hashtable)MiniJson.JsonDecode(payloadJSON["json"] as string);
				node.Add("receipt", json["purchaseToken"] as string);
				inapps.Add(string.Empty, node);
			}
		}
		content.Add("in_app", inapps);
		
		// If every product lacked a receipt, and was revoked above, no request is sent.
		if (inapps.Count == 0)
			return;
				
		Validate(content.ToString());
	}

    public override void Validate(string receipt)
    {

        string store = "AppleAppStore";

        // The store field sent is the name of the configured Android store enum value.
        store = StandardPurchasingModule.Instance().androidStore.ToString();
        
        if (string.IsNullOrEmpty(receipt))
        {
            return;
        }
        
        var dic = new Dictionary<string, string>()
        {
            { "store", store },
            { "receipt", receipt }
        };

        StartCoroutine(WaitForRequest(dic));
    }

    IEnumerator WaitForRequest(Dictionary<string, string> dic)
    {
        WWWForm form = new WWWForm();
        foreach (string key in dic.Keys)
        {
            form.AddField(key, dic[key]);
        }
        WWW www = new WWW(serverUrl, form);
        yield return www;

        // The sent text is parsed back to learn which product ids were asked about.
        JSONArray request = JSON.Parse(dic["receipt"])["in_app"].AsArray;
		
        // A successful request with an empty body confirms each requested pending purchase and
        // ends without reporting any as verified.
        if (www.error == null && string.IsNullOrEmpty(www.text))
        {
            for (int i = 0; i < request.Count; i++)
            {
                Product p = IAPManager.controller.products.WithStoreSpecificID(request[i]["product_id"]);

                if (p == null)
                    continue;

                IAPManager.controller.ConfirmPendingPurchase(p);
            }

            yield break;
        }

        // Otherwise the body is read as a JSON array of store-specific ids that passed.
        JSONArray response = JSON.Parse(www.text).AsArray;
        List<string> succeded = new List<string>();
        for (int i = 0; i < response.Count; i++)
        {
            succeded.Add(response[i]);
        }

        for (int i = 0; i < request.Count; i++)
        {
			Product p = IAPManager.controller.products.WithStoreSpecificID( request[i]["product_id"] );

			if (p == null)
				continue;

			// Confirm it
			IAPManager.controller.ConfirmPendingPurchase(p);

            // A request error still reports the product as verified.
            if (!string.IsNullOrEmpty(www.error))
            {
                if (IAPManager.isDebug)
                    Debug.Log("Verification URL error: " + www.error + ", " + www.text);

				IAPManager.GetInstance().PurchaseVerified(p.definition.id);
                continue;
            }
			
            if (succeded.Contains(p.definition.storeSpecificId))
            {
                if (IAPManager.isDebug)
                    Debug.Log(p.definition.storeSpecificId + " verification success.");

				IAPManager.GetInstance().PurchaseVerified(p.definition.id);
                continue;
            }
 			
            if (IAPManager.isDebug)
                Debug.Log("The receipt for '" + p.definition.storeSpecificId + "' could not be verified: " + www.text);

			// A product missing from the response list loses its stored purchase and its shop item
			// is reset; for a request of a and b with response ["a"], a is verified and b revoked.
			if (DBManager.GetPurchase(p.definition.id) > 0)
			{
				IAPItem item = null;
				if (ShopManager.GetInstance())
				{
					item = ShopManager.GetIAPItem(p.definition.id);
				}

                if (item)
                    item.Purchased(false);

				DBManager.RemovePurchase(p.definition.id);
			}
        }
    }

	/// <summary>
	/// Builds the same node as the loop in Validate(Product), plus the transaction id.
	/// </summary>
	private JSONNode ConvertToNode(Product p)
	{
		JSONNode node = new JSONClass();
		node.Add("product_id", p.definition.storeSpecificId);
		node.Add("transaction_id", p.transactionID);

		if (p.definition.type == ProductType.Subscription)
		{
			node.Add("subscription", bool.TrueString);
		}
		
		Hashtable mainJSON = (Hashtable)MiniJson.JsonDecode(p.receipt);
		Hashtable payloadJSON = (Hashtable)MiniJson.JsonDecode(mainJSON["Payload"] as string);
		Hashtable json = (Hashtable)MiniJson.JsonDecode(payloadJSON["json"] as string);
		node.Add("receipt", json["purchaseToken"] as string);

		return node;
	}
}
}
