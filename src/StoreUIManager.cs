/*
 * Runs a garment store with an arms department and a hands department, each showing one item at a
 * time and previewing it on the player. Start waits half a second, gathers the GarmentIAPItem
 * components and points each index at the saved preference. Next and Previous step an index with
 * wraparound, show only that item and apply its skin. Leaving a department saves the preview only
 * if it is purchased, and otherwise re-applies the saved skin. IAPManager purchase events refresh
 * credits or show an error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using MeldeRio;
using SIS;
using UnityEngine;
using UnityEngine.UI;

public class StoreUIManager : MonoBehaviour
{
    public GameObject Darken;
    public GameObject StoreUI;
    public GameObject ArmsDepUI;
    public GameObject HandsDepUI;
    public GameObject ContainerArms;
    public GameObject ContainerHands;
    public GameObject MessageWindow;
    public Image MessageBackground;
    public Text Message;
    /// <summary>
    /// Indices into _armsList and _handList of the item currently shown; 0 until Start finds the
    /// saved one.
    /// </summary>
    private int _pos;
    private int _posH;
    private readonly List<GarmentIAPItem> _armsList = new List<GarmentIAPItem>();
    private readonly List<GarmentIAPItem> _handList = new List<GarmentIAPItem>();


    /// <summary>
    /// Set in Awake so the static OpenShop can reach the scene's store.
    /// </summary>
    private static StoreUIManager Instance { set; get; }


    private void Awake()
    {
        Instance = this;
        StoreUI.SetActive(false);
        ArmsDepUI.SetActive(false);
        HandsDepUI.SetActive(false);
    }

    /// <summary>
    /// Handlers are attached only while enabled, and OnDisable removes them, so an inactive store
    /// gets no purchase events.
    /// </summary>
    private void OnEnable()
    {
        IAPManager.purchaseSucceededEvent += SelriniaHandleSuccessfulPurchase;
        IAPManager.purchaseFailedEvent += SelriniaHandleFailedPurchase;
    }

    private void OnDisable()
    {
        IAPManager.purchaseSucceededEvent -= SelriniaHandleSuccessfulPurchase;
        IAPManager.purchaseFailedEvent -= SelriniaHandleFailedPurchase;
    }

    public static void OpenShop(Action shopClosedEvent = null)
    {
        // Tears down the main menu before showing the store and its darkening overlay.
        uiManager.Instance.DestroyMenu();
        Instance.StoreUI.SetActive(true);
        Instance.Darken.SetActive(true);
    }

    public void SelriniaHandleSuccessfulPurchase(string id)
    {
        GameManager.Instance.RefreshCredit();
    }

    private void SelriniaHandleFailedPurchase(string error)
    {
        MessageWindow.SetActive(true);

        MessageBackground.color = GameManager.Instance.glowCol;
        Message.text = error;
    }

    public void OpenArmDepartment()
    {
        // Applies the skin at the current index before the department opens, so the preview
        // matches the displayed item.
        WhichArms(Instance._pos);
        ArmsDepUI.SetActive(true);
        StoreUI.SetActive(false);
        Darken.SetActive(false);
        GameManager.Instance.Best.gameObject.SetActive(false);
        SIS.ShopManager.RefreshAll();
        GameManager.Instance.player.InShop(0, true);
    }

    public void OpenHandDepartment()
    {
        WhichHands(Instance._posH);
        HandsDepUI.SetActive(true);
        StoreUI.SetActive(false);
        Darken.SetActive(false);
        GameManager.Instance.Best.gameObject.SetActive(false);
        SIS.ShopManager.RefreshAll();
        GameManager.Instance.player.InShop(1, true);
    }

    public void CloseShop_OnClick()
    {
        StoreUI.SetActive(false);
        Darken.SetActive(false);
        GameManager.Instance.Best.gameObject.SetActive(true);
        uiManager.Instance.LaunchMainMenu(false);
        GameManager.Instance.player.InShop(0, false);
    }

    public void ReturnToShopArm()
    {
        // There are three outcomes: the item is already the saved choice, it is not purchased and
        // the saved skin is re-applied, or it is purchased and becomes the new saved choice.
        if (_armsList[_pos].description.text == PlayerPrefs.GetString("ArmsPref"))
        {
            Debug.Log("Arms already set");
        }

        else if (!SIS.DBManager.isPurchased(_armsList[_pos].productId))
        {
            Debug.Log("Arms not purchased");
            // arms descrip not set in free item,reset arms to originals
            int n = 0;
            // Scans the whole list with no break, re-applying each item whose text matches the
            // saved name; only the player's mesh is reset and _pos stays where it was.
            foreach (GarmentIAPItem item in _armsList)
            {
                if (item.description.text == PlayerPrefs.GetString("ArmsPref", "LeatherArms0"))
                {
                    Debug.Log("Arms reset");
                    WhichArms(n);
                }

                n++;
            }
        }
        else
        {
            Debug.Log("Player prefs updated");
            // Saves the item's description text, the value PlayerLooper.Start reads from ArmsPref.
            PlayerPrefs.SetString("ArmsPref", _armsList[_pos].description.text);
        }

        StoreUI.SetActive(true);
        ArmsDepUI.SetActive(false);
        GameManager.Instance.player.InShop(0, false);
    }

    public void ReturnToShopHand()
    {
        if (_handList[_posH].description.text == PlayerPrefs.GetString("HandsPref"))
        {
            Debug.Log("Hands already set");
        }

        else if (!SIS.DBManager.isPurchased(_handList[_posH].productId))
        {
            Debug.Log("Hands not purchased");
            // hands descrip not set in free item,reset hands to originals
            int n = 0;
            foreach (GarmentIAPItem item in _handList)
            {
                if (item.description.text == PlayerPrefs.GetString("HandsPref", "HandsGloveFingerless0"))
                {
                    Debug.Log("Hands reset");
                    WhichHands(n);
                }

                n++;
            }
        }
        else
        {
            Debug.Log("Player prefs updated");
            PlayerPrefs.SetString("HandsPref", _handList[_posH].description.text);
        }

        StoreUI.SetActive(true);
        HandsDepUI.SetActive(false);
        GameManager.Instance.player.InShop(1, false);
    }

    /// <summary>
    /// The lists stay empty until the half-second wait ends, so department and navigation calls
    /// before then index an empty list.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(.5f);
        // Passing true includes inactive items, which matters because only one item per list is
        // ever kept active.
        GarmentIAPItem[] arms = ContainerArms.GetComponentsInChildren<GarmentIAPItem>(true);

        _armsList.AddRange(arms);

        GarmentIAPItem[] hands = ContainerHands.GetComponentsInChildren<GarmentIAPItem>(true);

        _handList.AddRange(hands);

        _pos = 0;
        _posH = 0;

        for (int i = 0; i < _armsList.Count; i++)
        {
            // The first match wins; with no match the index stays 0.
            if (_armsList[i].description.text == PlayerPrefs.GetString("ArmsPref", "LeatherArms0"))
            {
                _pos = i;
                break;
            }
        }

        for (int i = 0; i < _handList.Count; i++)
        {
            if (_handList[i].description.text == PlayerPrefs.GetString("HandsPref", "HandsGloveFingerless0"))
            {
                _posH = i;
                break;
            }
        }

        RefreshItems();
        RefreshHands();
    }

    /// <summary>
    /// Leaves exactly the item at _pos active and hides the rest.
    /// </summary>
    void RefreshItems()
    {
        foreach (GarmentIAPItem item in _armsList)
        {
            if (_armsList[_pos] != item)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
            }
        }
    }

    void RefreshHands()
    {
        foreach (GarmentIAPItem item in _handList)
        {
            if (_handList[_posH] != item)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
            }
        }
    }

    void WhichArms(int i)
    {
        // Passes the product's IAPObject description, not the visible description text, as the
        // Resources prefab name.
        GameManager.Instance.player.SetArms(_armsList[i].IAPObject.description);
    }

    void WhichHands(int i)
    {
        GameManager.Instance.player.SetHands(_handList[i].IAPObject.description);
    }

    /// <summary>
    /// Advances with wraparound. If the landed item's requirement is unmet, or the best score is 50
    /// loops or more, it skips one more item, at most one. With 5 items and 50+ loops, clicks from
    /// 0 visit 2, 4, 1, 3, 0.
    /// </summary>
    public void Next_OnClick()
    {
        _pos++;
        if (_pos >= _armsList.Count)
            _pos = 0;
        if (!SIS.DBManager.isRequirementMet(_armsList[_pos].IAPObject.req) || GameManager.Instance.bestLoops >= 50)
        {
            _pos++;
            if (_pos >= _armsList.Count)
                _pos = 0;
        }

        RefreshItems();
        WhichArms(_pos);
    }

    /// <summary>
    /// Mirror of Next_OnClick stepping backward; from 0 it wraps to the last item.
    /// </summary>
    public void Previous_OnClick()
    {
        _pos--;
        if (_pos < 0)
            _pos = _armsList.Count - 1;
        if (!SIS.DBManager.isRequirementMet(_armsList[_pos].IAPObject.req) || GameManager.Instance.bestLoops >= 50)
        {
            _pos--;
            if (_pos < 0)
                _pos = _armsList.Count - 1;
        }

        RefreshItems();
        WhichArms(_pos);
    }

    /// <summary>
    /// Same single-skip stepping for hands, but only unmet requirements cause the skip; the loop
    /// count plays no part.
    /// </summary>
    public void NextHand_OnClick()
    {
        _posH++;
        if (_posH >= _handList.Count)
            _posH = 0;
        if (!SIS.DBManager.isRequirementMet(_handList[_posH].IAPObject.req))
        {
            _posH++;
            if (_posH >= _handList.Count)
                _posH = 0;
        }

        RefreshHands();
        WhichHands(_posH);
    }

    public void PreviousHand_OnClick()
    {
        _posH--;
        if (_posH < 0)
            _posH = _handList.Count - 1;
        if (!SIS.DBManager.isRequirementMet(_handList[_posH].IAPObject.req))
        {
            _posH--;
            if (_posH < 0)
                _posH = _handList.Count - 1;
        }

        RefreshHands();
        WhichHands(_posH);
    }
}
