/*
 * Runs a credits shop panel through a static OpenShop that uses the instance set in Awake. Setup
 * colors the panel from the game's glow colour, and the "shop" animation plays forward to open and
 * backward to close. After each open, the first CloseShopIns call only sets a flag; the second
 * hides the panel and runs the caller's callback. A rewarded video grants 10 credits, or 20 for
 * backers.
 */
using System;
using I2.Loc;
using MeldeRio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopUIManager : MonoBehaviour
{ 
    public GameObject ShopUI;
    public Image background;
    public Image header;
    public Image message;
    public Transform Container;
    public RectTransform ShopHolder;
    public GameObject BackerPrompt;
    public Text VideoAmountText;
    public GameObject BackerWindow;
    
    public Image backerPrimptBackground;
    public Text backerVideoText;
    
    private bool showing = false;
    
    /// <summary>
    /// Set in Awake; OpenShop fails with a null reference if no instance has awoken.
    /// </summary>
    private static ShopUIManager _instance { get; set; }

    /// <summary>
    /// Replaced on every OpenShop, so only the latest caller's callback runs on close.
    /// </summary>
    private Action _shopClosedEvent;
       
    private void Awake()
    {
        _instance = this;
        ShopUI.SetActive(false);
    }

    public static void OpenShop(Action shopClosedEvent = null)
    {
        _instance._shopClosedEvent = shopClosedEvent;
        _instance.ShopUI.SetActive(true);
        SIS.ShopManager.RefreshAll();
        _instance.Setup();
        _instance.animate();
    }

    private void Setup()
    {
        if (GameManager.Instance.BackerActivated)
        {
            // The amounts shown, 20 for backers and 10 otherwise, match what adComplete grants.
            VideoAmountText.text = string.Format(ScriptLocalization.Get("FormattedCredits"), 20);
            backerVideoText.text = string.Empty;
        }
        else
        {
            VideoAmountText.text = string.Format(ScriptLocalization.Get("FormattedCredits"), 10);
            backerVideoText.text = ScriptLocalization.Get("BecomeABacker");
        }
            
        

        Color col = GameManager.Instance.glowCol;

        header.color = col;
        message.color = col;
        backerPrimptBackground.color = col;
        backerVideoText.color = col;
        // The header, message and prompt colors are set before the alpha change, so only the
        // background becomes 0.8 alpha; Color is a struct, so glowCol itself is untouched.
        col.a = 0.8f;
        background.color = col;

        LoopsIAPItem[] children = GetComponentsInChildren<LoopsIAPItem>();
        foreach (LoopsIAPItem child in children)
        {
            child.backSprite.color = col;
        }
    }

    public void animate()
    {

        if (GameManager.Instance.BackerActivated)
        {
            // Backers get no prompt, and the holder's bottom offset becomes 100 instead of zero.
            ShopHolder.offsetMin = new Vector2(0, 100);
            BackerPrompt.gameObject.SetActive(false);
        }
        else
        {
            BackerPrompt.gameObject.SetActive(true);
            ShopHolder.offsetMin = Vector2.zero;
        }
        
        // Resets the two-step close, so the next close again needs two CloseShopIns calls.
        showing = false;
        GetComponent<Animation>()["shop"].speed = 1;
        GetComponent<Animation>()["shop"].time = 0;
        GetComponent<Animation>().Play("shop");
    }

    public void CloseShop()
    {
        // A speed of -1 started at the clip's length plays the open animation backward from its
        // end.
        GetComponent<Animation>()["shop"].speed = -1;
        GetComponent<Animation>()["shop"].time = GetComponent<Animation>()["shop"].length;
        GetComponent<Animation>().Play("shop");
    }

    public void CloseShopIns()
    {
        if (showing)
        {
            ShopUI.SetActive(false);
            if (_shopClosedEvent != null)
                _shopClosedEvent.Invoke();
        }
        else
            showing = true;
    }

    public void BecomeBacker_OnClick()
    {
        ShopUI.SetActive(false);
        BackerUIMenuManager.OpenBacker(false, BackerClosed);
    }

    private void BackerClosed(int backerState)
    {
        ShopUI.SetActive(true);
        // The backer prompt returns unless backerState is 0 (Continue after becoming a backer).
        BackerPrompt.gameObject.SetActive(backerState != 0);
        SIS.ShopManager.RefreshAll();
    }

    public void ViewAd()
    {
        AudioController.Play("affirm1");
        AdManager.Instance.RequestAndShowVideoAd(adComplete, false);
    }

    /// <summary>
    /// Credits are added only when the ad reports a reward; the shown credit total is then
    /// refreshed.
    /// </summary>
    void adComplete(bool rewarded)
    {
        if (rewarded == true)
        {
            SIS.DBManager.IncreaseFunds("credits", GameManager.Instance.BackerActivated ? 20 : 10);
            GameManager.Instance.RefreshCredit();
        }
    }

}
