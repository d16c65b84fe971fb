/*
 * Runs the main menu screen. On start it selects the default button, shows the best score, shows
 * the backer panel when backer mode is on, and pulses the hand graphic. The intro hides every
 * child not tagged Ignore, and a coroutine reveals them one by one in random order with short
 * random pauses. After that it plays a promo and an interstitial ad. The click handlers play
 * sounds, log analytics and open the shop, leaderboard, achievement or options screens.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MelviRo;
using CalriZo;

public class MenuUIManager : BaseMenuManager
{

    public RectTransform Hand;
    public RectTransform Holder;
    public RectTransform Backer;

    public GameObject StartObj;

    // Use this for initialization
    void Start()
    {

        EventSystem.current.SetSelectedGameObject(StartObj);
        uiManager.Instance.SetBest();
        // Raising the holder's bottom edge by 100 leaves room for the backer panel that the next
        // line enables.
        Holder.offsetMin = GameManager.Instance.BackerActivated ? new Vector2(0, 100) : Vector2.zero;
        Backer.gameObject.SetActive(GameManager.Instance.BackerActivated);
        intro();

        LeanTween.scale(Hand, new Vector3(.6f, .6f, .6f), 0.6f)
            .setLoopPingPong()
            .setEase(LeanTweenType.easeInOutQuad);
    }

    public void Start_OnClick()
    {
        AudioController.Play("Vwoom");
        AudioController.Play("colour");
        uiManager.Instance.StartGame();
    }

    public void Shop_OnClick()
    {
        ShopUIManager.OpenShop(null);
        AudioController.Play("affirm1");
    }

    public void Leader_OnClick()
    {
        GameManager.ShowLeader("main");
        AudioController.Play("affirm1");
    }

    public void Achieve_OnClick()
    {
        GameManager.ShowAchieve("main");
        AudioController.Play("affirm1");
    }

    public void Options_OnClick()
    {
        AudioController.Play("affirm1");
        // The menu removes itself before the options screen opens; the options close handler can
        // relaunch the menu.
        GameObject.Destroy(this.gameObject);
        uiManager.Instance.ShowOptions(true);
    }


    void intro()
    {
        AudioController.Play("load");
        Transform[] allGameObjects = GetComponentsInChildren<Transform>();
        List<Transform> tempObj = new List<Transform>();
        foreach (Transform g in allGameObjects)
        {
            if (g.gameObject.tag != "Ignore")
            {
                g.gameObject.SetActive(false);
                tempObj.Add(g);
            }
        }
        StartCoroutine(ShowInterface(tempObj));

    }


    IEnumerator ShowInterface(List<Transform> children)
    {
        for (int i = 0; i < children.Count; i++)
        {
            Int32 random = 0;
            // Picks random indices until it lands on a child that is still hidden. Each pass
            // reveals one child, so after Count passes every listed child is active.
            do
            {
                random = UnityEngine.Random.Range(0, children.Count);
            } while (children[random].gameObject.activeSelf);
            children[random].gameObject.SetActive(true);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.08f));
        }

        // The promo and the ad wait half a second after the last child appears.
        yield return new WaitForSeconds(0.5f);
        MelviRo.SelriniaPromo.Instance.PlayPromo();
        AdManager.Instance.ShowInsterstitialAd();
    }

    public void OpenShop_OnClick()
    {
        GameAnalytics.Instance.LogEvent("openShop", "menu", "main");
        ShopUIManager.OpenShop(null);
    }

    public void OpenArmShop_OnClick()
    {
        GameAnalytics.Instance.LogEvent("openArmShop", "menu", "main");
        StoreUIManager.OpenShop(null);
    }
}
