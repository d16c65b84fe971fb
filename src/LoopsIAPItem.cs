/*
 * Shows a shop item's credit amount, with a doubled bonus figure when backer mode is on. Init
 * captures the base amount from the first virtual price, and Refresh rebuilds that price entry and
 * both labels from it on each call.
 */
using UnityEngine;
using UnityEngine.UI;
using SIS;

public class LoopsIAPItem : IAPItem {

    public Image backSprite;
    public Text BackerExtra;

    public override void Init(IAPObject obj)
    {
        base.Init(obj);
        // Captured before Refresh writes to the amount, so repeated refreshes start from the base
        // instead of compounding: a base of 100 shows 100 and 200, never 400.
        _price = obj.virtualPrice[0].amount;
        Refresh(obj);
    }

    private int _price;
    public override void Refresh(IAPObject obj)
    {
        base.Refresh(obj);
        if (GameManager.Instance.BackerActivated)
        {
            obj.virtualPrice[0].amount = _price;
            description.text = string.Format(I2.Loc.ScriptLocalization.Get("FormattedCredits"), Mathf.CeilToInt(obj.virtualPrice[0].amount));
            description.transform.GetChild(0).gameObject.SetActive(true);
            BackerExtra.color = Color.white;
            // After this branch the price entry keeps double the base until the next refresh.
            obj.virtualPrice[0].amount = _price * 2;
            BackerExtra.text = string.Format(I2.Loc.ScriptLocalization.Get("FormattedCredits"), Mathf.CeilToInt(obj.virtualPrice[0].amount));
        }
        else
        {
            obj.virtualPrice[0].amount = _price;
            description.text = string.Format(I2.Loc.ScriptLocalization.Get("FormattedCredits"), Mathf.CeilToInt(obj.virtualPrice[0].amount));
            description.transform.GetChild(0).gameObject.SetActive(false);
            BackerExtra.color = Color.white;
            BackerExtra.text = string.Format(I2.Loc.ScriptLocalization.Get("BackersGetFormatted"), obj.virtualPrice[0].amount);
        }
    }

}
