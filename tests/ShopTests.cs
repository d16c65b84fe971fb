/*
 * Tests of the shop, the backer flow, store purchases and their receipt checks, virtual credits,
 * analytics events and the garment store, each driving the main scene through SceneTest. Results
 * are read from DBManager funds and purchases, PlayerPrefs, the printed screen and the fake store,
 * ad and analytics state. Each test owns a TestServer that answers receipt posts with a JSON array
 * of the product ids it verifies; it starts empty and tests replace Answer before a purchase that
 * should be kept. Load points the validator at that server before the first frame, and Dispose
 * closes the server before the base checks errors and deletes the data folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalriZo;
using Heyzap;
using SIS;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests : SceneTest
{
    const string Pack = "com.selrinia.looper.creditpack1", NoAds = "com.selrinia.looper.removeads";

    /// <summary>
    /// An empty array verifies nothing, so by default every posted purchase is rejected.
    /// </summary>
    readonly TestServer server = new TestServer { Answer = (path, form) => "[]" };

    /// <summary>
    /// Looked up on each use because a reload replaces the scene's objects.
    /// </summary>
    static ShopUIManager Shop => UnityEngine.Object.FindObjectOfType<ShopUIManager>();
    static StoreUIManager Store => UnityEngine.Object.FindObjectOfType<StoreUIManager>();
    static int Credits => DBManager.GetFunds("credits");

    /// <summary>
    /// The main scene with its receipt validator pointed at this test's server, before its first frame.
    /// </summary>
    void Load()
    {
        Example.MainScene.Load(Data);
        // Set before any frame, so the receipt check made at start already posts here.
        UnityEngine.Object.FindObjectOfType<ReceiptValidatorServer>().serverUrl = server.Url + "/receipts";
    }
    /// <summary>
    /// The server is closed before the base checks errors and deletes the data folder.
    /// </summary>
    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    [Fact]
    public void ShopOpensFromTheMenuTheOfferAndGameOverAndItsCloseClipRunsTheCallback()
    {
        StartRun();
        // The run ends without input; the wait lasts until the continue offer and the shop both
        // exist.
        Until(() => Shop != null && UnityEngine.Object.FindObjectOfType<ContinueUIManager>() != null);
        var offer = UnityEngine.Object.FindObjectOfType<ContinueUIManager>();
        Do("click ContinueUIManager.BuyRetry_OnClick", "wait 0.6");
        Assert.True(Shop.ShopUI.activeSelf);
        // Opening the shop from the offer hides the offer's holder.
        Assert.False(offer.ContinueHolder.activeSelf);
        Do("wait 3");
        // Three seconds in the shop have not expired the offer.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ContinueUIManager>());
        // Closing plays the clip backwards; its end event hides the shop and resumes the count.
        Do("click ShopUIManager.CloseShop", "wait 0.6");
        Assert.False(Shop.ShopUI.activeSelf);
        Assert.True(offer.ContinueHolder.activeSelf);
        // The countdown shows 3 again after the shop closes.
        Assert.Equal("3", offer.CountdownText.text);
        Until(() => UnityEngine.Object.FindObjectOfType<GameOverUIManager>() != null);
        Do("wait 3", "click GameOverUIManager.OpenShop_OnClick", "wait 0.6");
        Assert.Contains("CLOSE", Screen());
        Do("click ShopUIManager.CloseShop", "wait 0.6", "click GameOverUIManager.Home", "wait 3", "click MenuUIManager.OpenShop_OnClick", "wait 0.6");
        Assert.True(Shop.ShopUI.activeSelf);
        // Each opening logs openShop with the menu it came from, in order.
        Assert.Equal(new[] { "continue", "gameOver", "main" },
            Analytics.Events.Where(e => e.Name == "openShop").Select(e => (string)e.Parameters["menu"]));
    }

    [Fact]
    public void ItemsShowTheirCreditsAndTheBackerOfferAndOnlyAWatchedVideoPaysTen()
    {
        ToMenu();
        Do("click MenuUIManager.Shop_OnClick", "wait 0.6");
        List<string> screen = Screen();
        Assert.Contains("50 Credits", screen);
        Assert.Contains("Backers get 50 extra", screen);
        Assert.Contains("Become a backer", screen);
        Assert.Equal("10 Credits", Shop.VideoAmountText.text);
        // A skipped video pays nothing; a watched one pays 10 once it has finished.
        HZIncentivizedAd.PlayerSkips = true;
        Do("click ShopUIManager.ViewAd", "wait 0.6");
        Assert.Equal(0, Credits);
        HZIncentivizedAd.PlayerSkips = false;
        Do("click ShopUIManager.ViewAd", "wait 2.5");
        Assert.Equal(10, Credits);
        Assert.Contains("10", Screen());
    }

    [Fact]
    public void BackerPromptReturnsWhenTheBackerMenuIsClosedAndGoesAfterJoiningAndDoublesCredits()
    {
        ToMenu();
        Do("click MenuUIManager.Shop_OnClick", "wait 0.6", "click ShopUIManager.BecomeBacker_OnClick");
        Assert.False(Shop.ShopUI.activeSelf);
        // Closing the backer menu without joining brings the shop back with the prompt still up.
        Do("click BackerUIMenuManager.Close_OnClick");
        Assert.True(Shop.ShopUI.activeSelf);
        Assert.True(Shop.BackerPrompt.activeSelf);
        Assert.False(GameManager.Instance.BackerActivated);
        Do("click ShopUIManager.BecomeBacker_OnClick", "click BackerUIMenuManager.Backer_OnClick", "click BackerUIMenuManager.Continue_OnClick");
        Assert.True(Shop.ShopUI.activeSelf);
        Assert.False(Shop.BackerPrompt.activeSelf);
        Assert.True(GameManager.Instance.BackerActivated);
        // As a backer the 50-credit pack shows 100, and the video pays 20 instead of 10.
        Assert.Contains("100 Credits", Screen());
        Do("click ShopUIManager.ViewAd", "wait 0.6");
        Assert.Equal(20, Credits);
        // A backer's credit pack gives the doubled amount it shows.
        Do("quit");
        // Reloaded on the same Data, so backer status survives.
        Load();
        Do("wait 8", "click MenuUIManager.Shop_OnClick", "wait 0.6");
        Assert.Equal("20 Credits", Shop.VideoAmountText.text);
        server.Answer = (path, form) => "[\"" + Pack + "\"]";
        FakeStore.PayNext(Pack);
        ShopManager.GetIAPItem(Pack).Purchase();
        Do("wait 0.05");
        // 20 from the video plus the doubled pack of 100 makes 120.
        Assert.Equal(120, Credits);
    }

    [Fact]
    public void ARefusedPackShowsTheStoresMessageAPaidOneAddsItsCreditsAndPaidRemoveAdsTakesTheBannerAway()
    {
        Load();
        Do("wait 8", "click MenuUIManager.Shop_OnClick", "wait 0.6");
        // Without PayNext the fake store declines, and a declined purchase posts no receipt.
        ShopManager.GetIAPItem(Pack).Purchase();
        Do("wait 0.05");
        Assert.Contains("Purchase failed: PaymentDeclined", Screen());
        Assert.Equal(0, Credits);
        Assert.Empty(server.Posts);
        server.Answer = (path, form) => "[\"" + Pack + "\"]";
        FakeStore.PayNext(Pack);
        ShopManager.GetIAPItem(Pack).Purchase();
        Do("wait 0.05");
        Assert.Equal(50, Credits);
        Assert.Contains("50 credits were added!", Screen());
        // A verified pack is confirmed back to the store.
        Assert.Contains(IAPManager.controller.products.WithID(Pack), ((FakeStoreController)IAPManager.controller).confirmed);
        Do("wait 2.5");
        Assert.Contains("50", Screen());

        Do("click ShopUIManager.BecomeBacker_OnClick", "click BackerUIMenuManager.Backer_OnClick", "click BackerUIMenuManager.Continue_OnClick");
        // The banner still shows after joining as a backer; only the remove-ads purchase takes it
        // away.
        Assert.True(HZBannerAd.Showing);
        server.Answer = (path, form) => "[\"" + NoAds + "\"]";
        FakeStore.PayNext(NoAds);
        IAPManager.PurchaseProduct(NoAds);
        Do("wait 0.05");
        Assert.False(HZBannerAd.Showing);
        Assert.Contains("Ads disabled!", Screen());
    }

    [Fact]
    public void ReceiptsArePostedAndOnlyPurchasesTheServerVerifiesAreKept()
    {
        // Saved as owned, but the store holds no receipt for it: dropped at start without a post.
        Load();
        // Set before the first frame, so the start check sees the saved purchase.
        DBManager.SetPurchase(NoAds);
        Do("wait 0.05");
        Assert.False(DBManager.isPurchased(NoAds));
        Assert.Empty(server.Posts);

        server.Answer = (path, form) => "[\"" + NoAds + "\"]";
        FakeStore.PayNext(NoAds);
        IAPManager.PurchaseProduct(NoAds);
        Do("wait 0.05");
        Assert.True(DBManager.isPurchased(NoAds));
        // Confirmed before the intro has filled the credits label, the message still shows.
        Assert.Contains("Shop message: Ads disabled!", Lines);
        // The post names the store and sends the receipt as JSON with the bundle, the product and
        // its token.
        Assert.Equal("GooglePlay", server.Posts[0].Form["store"]);
        var sent = SIS.SimpleJSON.JSON.Parse(server.Posts[0].Form["receipt"]);
        Assert.Equal("com.selrinia.looper", (string)sent["bundle_id"]);
        Assert.Equal(NoAds, (string)sent["in_app"][0]["product_id"]);
        Assert.StartsWith("token-" + NoAds, (string)sent["in_app"][0]["receipt"]);

        // The next start posts the restored receipt again; now the server rejects it.
        Do("quit");
        // The server now verifies nothing.
        server.Answer = (path, form) => "[]";
        Load();
        Do("wait 0.05");
        // One post for the purchase and one for the restore at this start.
        Assert.Equal(2, server.Posts.Count);
        Assert.False(DBManager.isPurchased(NoAds));
        // Rejected by the server, the product is still confirmed to the store.
        Assert.Contains(IAPManager.controller.products.WithID(NoAds), ((FakeStoreController)IAPManager.controller).confirmed);
    }

    [Fact]
    public void VirtualPriceAffordabilityAndSpendingRefusedWhenShort()
    {
        ToMenu();
        Assert.Equal(100, SelriniaDBManager.GetVirtualPriceById("com.selrinia.looper.arms1"));
        // -1 marks a product with no virtual price.
        Assert.Equal(-1, SelriniaDBManager.GetVirtualPriceById(NoAds));
        // 99 is one short of the price, so buying and spending are refused and funds stay put.
        DBManager.IncreaseFunds("credits", 99);
        Assert.False(SelriniaDBManager.CanAffordPurchaseById("com.selrinia.looper.arms1"));
        Assert.False(SelriniaDBManager.SpendCurrency("credits", 100));
        Assert.Equal(99, Credits);
        // Exactly 100 is enough, and spending it leaves 0.
        DBManager.IncreaseFunds("credits", 1);
        Assert.True(SelriniaDBManager.CanAffordPurchaseById("com.selrinia.looper.arms1"));
        Assert.True(SelriniaDBManager.SpendCurrency("credits", 100));
        Assert.Equal(0, Credits);
    }

    [Fact]
    public void AnalyticsCallsNothingReachesEachSendTheirEvent()
    {
        ToMenu();
        // Events logged while loading are cleared so only these calls count.
        Analytics.Events.Clear();
        GameAnalytics a = GameAnalytics.Instance;
        a.LogScreen("Menu");
        a.LogSocial("Twitter", "share");
        a.LogEvent("Tap");
        a.LogEvent("Hit", new Vector3(1, 2, 3));
        a.LogVirtualPurchase("store", "arms1", 100);
        a.LogRealPurchase(Pack, "USD", 0.99m);
        a.SetUserId("u1");
        // LogSocial sends an empty Target, a vector is split into x, y and z, and a real purchase
        // becomes Transaction with amount before currency.
        Assert.Equal(new[] { "Screen {ScreenName=Menu}", "Social {Network=Twitter, Action=share, Target=}", "Tap {}", "Hit {x=1, y=2, z=3}",
            "VirtualPurchase {EventLabel=store, EventAction=arms1, EventValue=100}", "Transaction {productId=" + Pack + ", amount=0.99, currency=USD}" },
            Analytics.Events.Select(e => e.ToString()));
        // SetUserId sets the user on Analytics rather than logging an event.
        Assert.Equal("u1", Analytics.UserId);
    }

    [Fact]
    public void StoreReplacesTheMenuAndTriesArmsOnSkippingTheLockedOneThenRevertsTheUnbought()
    {
        ToMenu();
        Do("click MenuUIManager.OpenArmShop_OnClick", "wait 0.05");
        // The arm store replaces the menu instead of opening over it.
        Assert.Null(UnityEngine.Object.FindObjectOfType<MenuUIManager>());
        Assert.Contains("ARMS", Screen());
        Do("click StoreUIManager.OpenArmDepartment", "click StoreUIManager.Next_OnClick");
        // Next tries the mesh on the player at once; the screen lists it as LeatherArms1.
        Assert.Equal("LeatherArms10", GameManager.Instance.player.ArmsMeshRen[0].sharedMesh.name);
        Assert.Contains("LeatherArms1", Screen());
        Do("click StoreUIManager.Next_OnClick");
        Assert.Equal("LeatherArms00", GameManager.Instance.player.ArmsMeshRen[0].sharedMesh.name);
        Do("click StoreUIManager.Previous_OnClick");
        Assert.Equal("LeatherArms10", GameManager.Instance.player.ArmsMeshRen[0].sharedMesh.name);
        Do("click StoreUIManager.ReturnToShopArm");
        // Leaving the department without buying restores the mesh and saves no ArmsPref.
        Assert.Equal("LeatherArms00", GameManager.Instance.player.ArmsMeshRen[0].sharedMesh.name);
        Assert.Equal("", PlayerPrefs.GetString("ArmsPref"));
        Assert.True(Store.StoreUI.activeSelf);
        Do("click StoreUIManager.CloseShop_OnClick", "wait 1");
        Assert.False(Store.StoreUI.activeSelf);
        Assert.Contains("PLAY", Screen());
    }

    [Fact]
    public void HandsAreBoughtWithCreditsWhenAffordableAndABoughtLookIsKept()
    {
        ToMenu();
        Do("click MenuUIManager.OpenArmShop_OnClick", "click StoreUIManager.OpenHandDepartment", "click StoreUIManager.NextHand_OnClick");
        Assert.Equal("HandsGloveFingerless10", GameManager.Instance.player.HandsMeshRen[0].sharedMesh.name);
        Do("click GarmentIAPItem.Purchase");
        // With no credits the purchase is refused.
        Assert.Contains("Insufficient funds.", Screen());
        Assert.False(DBManager.isPurchased("com.selrinia.looper.hands1"));
        DBManager.IncreaseFunds("credits", 100);
        Do("click GarmentIAPItem.Purchase", "click StoreUIManager.ReturnToShopHand");
        // Buying spends the 100 credits, saves the look in HandsPref and keeps the mesh after
        // leaving.
        Assert.Equal(0, Credits);
        Assert.Equal("HandsGloveFingerless1", PlayerPrefs.GetString("HandsPref"));
        Assert.Equal("HandsGloveFingerless10", GameManager.Instance.player.HandsMeshRen[0].sharedMesh.name);
    }
}
