/*
 * Plays the game's menus through the SceneTest helpers: Do runs scripted steps such as waits,
 * taps, screen turns and clicks on a named handler, Until waits on a condition, and Screen and
 * Lines give the text on screen and the output lines. Each test starts from a run or the menu,
 * clicks through the continue offer, game over, options, shop, backer and leaderboard screens, and
 * checks what they change. The checks cover game state, saved prefs, the credits store and the
 * recorded ads, shares, scores, analytics events and sounds. Offer and Over wait for the next
 * continue offer or game over screen and return it. A test therefore reads the new screen after a
 * click rather than the one being removed.
 */
using System;
using System.IO;
using System.Linq;
using Heyzap;
using SIS;
using Thinksquirrel.Utilities;
using UnitySocial;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests : SceneTest
{
    static GameManager GM => GameManager.Instance;

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>
    /// The next continue offer or game over; the screen just left goes at the end of the frame.
    /// </summary>
    ContinueUIManager Offer()
    {
        Do("wait 0.1");
        Until(() => Find<ContinueUIManager>() != null);
        return Find<ContinueUIManager>();
    }

    GameOverUIManager Over()
    {
        Do("wait 0.1");
        Until(() => Find<GameOverUIManager>() != null);
        // The extra second lets the game over screen finish showing its parts before stats and
        // buttons are read; the turn test below shows those parts still arrive after the screen
        // appears.
        Do("wait 1");
        return Find<GameOverUIManager>();
    }

    [Fact]
    public void ContinuesByAnAdByABackerTurnAndAfterJoiningFromTheOffer()
    {
        StartRun();
        ContinueUIManager c = Offer();
        // Backing from the offer opens the backer menu, whose ad then swaps the offer's continue
        // panel for the post-ad panel.
        Do("click ContinueUIManager.Backer_OnClick", "click BackerUIMenuManager.ShowAd");
        Assert.True(c.PostAdHolder.activeSelf);
        Assert.False(c.ContinueHolder.activeSelf);
        // Each continue adds one to the count: this first one makes 2, the backer turn makes 3 and
        // the free backer continue makes 4.
        Do("click ContinueUIManager.Continue_OnClick");
        Assert.Equal(2, GM.continues);

        // The ad took a step off the price and is not offered again this run.
        Offer();
        Assert.Contains("5 Credits", Screen());
        Assert.Contains("Credits remaining: 1", Screen());
        Do("click ContinueUIManager.Backer_OnClick");
        // With the ad already used this run, the backer menu opened from the offer hides its ad
        // holder.
        Assert.False(Find<BackerUIMenuManager>().AdHolder.activeSelf);
        Do("click BackerUIMenuManager.Backer_OnClick", "click BackerUIMenuManager.Continue_OnClick");
        Assert.True(GM.BackerActivated);
        Assert.Equal(3, GM.continues);

        c = Offer();
        // Once the player is a backer, the offer drops the backer button and shows one free
        // continue left. Taking it leaves credits at 1, so it costs nothing.
        Assert.False(c.BackerButton.activeSelf);
        Assert.Contains("1 remaining", Screen());
        Do("click ContinueUIManager.BackerContinue_OnClick");
        Assert.Equal(4, GM.continues);
        Assert.Equal(1, DBManager.GetFunds("credits"));
    }

    [Fact]
    public void GameOverShowsTheRunSavesAndReportsItThenRerunsContinuesAndGoesHome()
    {
        StartRun();
        // Before any best is saved, the in-run Best label is hidden.
        Assert.False(GM.Best.gameObject.activeSelf);
        GameOverUIManager g = Over();
        Assert.Contains("New highscore!", Screen());
        // Each stat is an array of texts and only the first is read; this one-loop run with no
        // jumps gives 1, 1, 0 and 11.4 mph.
        Assert.Equal(new[] { "1", "1", "0", "11.4 mph" }, new[] { g.Loops, g.LoopStreakStat, g.JumpsStat, g.VelocityStat }.Select(t => t[0].text));
        Assert.Equal(1, PlayerPrefs.GetInt("Highscore"));
        Assert.Equal(1, PlayerPrefs.GetInt("BestCleanScorePref"));
        // One loop, a streak of one and one clean loop go to the three boards. One play session
        // event with loops, score and clean score of 1 is sent, and the session is no longer
        // active.
        Assert.Equal(new[] { "gp_Loops 1", "gp_Streak 1", "gp_CleanLoops 1" }, Social.ReportedScores.Select(s => s.BoardId + " " + s.Score));
        var sent = Assert.Single(PlaySession.Events);
        Assert.Equal((1.0, 1.0, 1.0), (sent["loops"], sent["score"], sent["clean_score"]));
        Assert.False(PlaySession.isActive);

        // Rerun removes the game over screen within 0.1 seconds and starts a new play session.
        Do("click GameOverUIManager.Rerun", "wait 0.1");
        Assert.Null(Find<GameOverUIManager>());
        Assert.True(PlaySession.isActive);
        Over();
        // The saved best of 1 shows, and with no better run no new highscore message appears.
        Assert.Contains("Best: 1", Screen());
        Assert.DoesNotContain("New highscore!", Screen());

        // Continuing from game over counts as the second continue, and the next death leads back
        // to game over.
        Do("click GameOverUIManager.ContinueNow", "wait 0.1");
        Assert.Null(Find<GameOverUIManager>());
        Assert.Equal(2, GM.continues);
        Over();
        Do("click GameOverUIManager.Home", "wait 1");
        Assert.NotNull(Find<MenuUIManager>());
        // Home resets the loop count and puts the player back at z 0, while the menu still shows
        // the saved best.
        Assert.Equal((0, 0f), (GM.loops, GM.player.transform.position.z));
        Assert.Contains("Best: 1", Screen());
    }

    [Fact]
    public void FiftyLoopsCongratulateAndCountTheLooperData()
    {
        StartRun();
        Until(() => GM.loops == 1);
        // After the first real loop the count is set straight to 50, so game over reads a 50-loop
        // run without playing it.
        GM.loops = 50;
        GameOverUIManager g = Over();
        Assert.True(g.CongratsMessage.activeSelf);
        // The 50-loop run sets the looper player data to 1, and sharing from the congrats puts the
        // 50 into its message.
        Assert.Equal(1, DBManager.GetPlayerData("looper"));
        Do("click GameOverUIManager.Share_OnClick", "wait 0.1");
        Assert.StartsWith("I beat all the loops with 50!", NPBinding.Sharing.LastShown.Text);
        // Closing hides the congrats message within a second while the game over screen stays.
        Do("click GameOverUIManager.CloseCongrats", "wait 1");
        Assert.False(g.CongratsMessage.activeSelf);
    }

    [Fact]
    public void GameOverExtrasAudioShareRateLeaderboardShopLayoutsAndOptions()
    {
        StartRun();
        Do("wait 0.1");
        Until(() => Find<GameOverUIManager>() != null);
        // Turned and back while its parts are still being shown, the screen goes on.
        Do("turn", "wait 0.05", "turn", "wait 1");
        GameOverUIManager g = Find<GameOverUIManager>();
        // After the two turns the screen is in its vertical layout.
        Assert.True(g.Vertical.activeSelf);
        Do("click GameOverUIManager.AudioWindow", "wait 0.6");
        Assert.True(g.audioWindowObj.gameObject.activeSelf);
        // ToggleAudio 0 is music and 1 is sound effects. Turning either off saves 0, sets its
        // volume to 0.01 rather than 0 and labels it OFF; the effects toggle drives the 3D
        // category.
        Do("click GameOverUIManager.ToggleAudio 0");
        Assert.Equal((0, 0.01f, "OFF"), (PlayerPrefs.GetInt("music"), AudioController.GetCategoryVolume("music"), g.musicText.text));
        Assert.True(g.AudioOn[0].gameObject.activeSelf);
        Do("click GameOverUIManager.ToggleAudio 1");
        Assert.Equal((0, 0.01f, "OFF"), (PlayerPrefs.GetInt("sfx"), AudioController.GetCategoryVolume("3D"), g.fxText.text));
        Assert.True(g.AudioOff[0].gameObject.activeSelf);
        Assert.False(g.AudioOn[0].gameObject.activeSelf);
        Do("click GameOverUIManager.CloseAudio", "wait 0.6");
        Assert.False(g.audioWindowObj.gameObject.activeSelf);

        // Sharing builds the text from the loop count and the rate link and writes an image file
        // for the sheet.
        Do("click GameOverUIManager.Share_OnClick", "wait 0.1");
        ShareSheet sheet = NPBinding.Sharing.LastShown;
        Assert.Equal("I made 1 loops! Can you beat it? https://app.example/rate", sheet.Text);
        Assert.True(File.Exists(sheet.ImagePath));
        // Rate opens the store link, which shows as an OpenURL line in the output. Leaderboard
        // shows the board UI once, and shop opens its panel.
        Do("click GameOverUIManager.Rate_OnClick", "click GameOverUIManager.Leader_OnClick", "click GameOverUIManager.OpenShop_OnClick");
        Assert.Contains("OpenURL: https://app.example/rate", Lines);
        Assert.Equal(1, Social.LeaderboardUIShown);
        Assert.True(Find<ShopUIManager>().ShopUI.activeSelf);

        // Each turn switches between the horizontal and vertical layouts within 0.1 seconds.
        Do("turn", "wait 0.1");
        Assert.Equal((false, true), (g.Vertical.activeSelf, g.Horizontal.activeSelf));
        Do("turn", "wait 0.1");
        Assert.Equal((true, false), (g.Vertical.activeSelf, g.Horizontal.activeSelf));

        // Options replaces the game over screen, and closing options brings the game over screen
        // back rather than the menu.
        Do("click GameOverUIManager.Options_OnClick", "wait 0.1");
        Assert.Null(Find<GameOverUIManager>());
        Do("click OptionsManager.Close_OnClick", "wait 0.1");
        Assert.Null(Find<OptionsManager>());
        Assert.NotNull(Find<GameOverUIManager>());
    }

    [Fact]
    public void OptionsSaveAndApplyEachToggleLinkTheStudioAndCloseToTheMenu()
    {
        ToMenu();
        Do("click MenuUIManager.Options_OnClick", "wait 0.1");
        Assert.Contains("Ver: 1.5", Screen());
        // The shake count is read before the toggles, so the test can show that switching shake
        // off shakes nothing and switching it back on shakes once.
        int shakes = CameraShake.Shakes;
        Do("click OptionsManager.HandsToggle", "click OptionsManager.ShakeToggle", "click OptionsManager.MusicToggle",
            "click OptionsManager.SFXToggle", "click OptionsManager.Backertoggle", "wait 2.1");
        // After one click each, four prefs read 0 and the backer pref reads 1. By 2.1 seconds the
        // arms are hidden, the three audio categories sit at 0.01 and the backer banner shows.
        Assert.Equal(new[] { 0, 0, 0, 0, 1 }, new[] { "ShowHands", "Shake", "music", "sfx", "BackerPref" }.Select(k => PlayerPrefs.GetInt(k)));
        Assert.Equal(shakes, CameraShake.Shakes);
        Assert.False(GM.player.Arms.activeSelf);
        Assert.Equal(new[] { 0.01f, 0.01f, 0.01f }, new[] { "music", "sfx", "3D" }.Select(AudioController.GetCategoryVolume));
        Assert.True(GM.BackerActivated);
        Assert.True(HZBannerAd.Showing);

        // A second click on hands, shake and music turns them back on: the arms show, one shake
        // plays and music returns to full volume 1.
        Do("click OptionsManager.HandsToggle", "click OptionsManager.ShakeToggle", "click OptionsManager.MusicToggle");
        Assert.True(GM.player.Arms.activeSelf);
        Assert.Equal(shakes + 1, CameraShake.Shakes);
        Assert.Equal(1f, AudioController.GetCategoryVolume("music"));

        // Both studio links are opened by URL and show as OpenURL lines.
        Do("click OptionsManager.SelriniaTwitter_OnClick", "click OptionsManager.SelriniaYoutube_OnClick");
        Assert.Contains("OpenURL: https://twitter.com/STUDIO_ID", Lines);
        Assert.Contains("OpenURL: https://www.youtube.com/channel/STUDIO_ID", Lines);
        Do("click OptionsManager.Close_OnClick", "wait 0.1");
        Assert.Null(Find<OptionsManager>());
        Assert.NotNull(Find<MenuUIManager>());
    }

    [Fact]
    public void BackersGetTheBannerDoubleCreditsAndTwoFreeContinuesUntilTheyLeave()
    {
        ToMenu();
        // Becoming a backer goes through the shop's backer menu. The banner shows at once, and a
        // Backer analytics event with action True is logged.
        Do("click MenuUIManager.Shop_OnClick", "wait 0.6", "click ShopUIManager.BecomeBacker_OnClick", "click BackerUIMenuManager.Backer_OnClick",
            "click BackerUIMenuManager.Continue_OnClick", "click ShopUIManager.CloseShop", "wait 0.6");
        Assert.True(HZBannerAd.Showing);
        Assert.Equal("True", Analytics.Events.Last(e => e.Name == "Backer").Parameters["EventAction"]);
        Do("click MenuUIManager.Start_OnClick");
        Until(() => GM.loops == 1);
        // One loop as a backer gives 2 credits, double the single credit a non-backer gets per
        // loop.
        Assert.Equal(2, DBManager.GetFunds("credits"));
        // Backers get two free continues: the offers show 2 remaining and then 1, with the paid
        // backer button hidden. The third offer has no free continue button.
        for (int left = 2; left > 0; left--)
        {
            Assert.False(Offer().BackerButton.activeSelf);
            Assert.Contains(left + " remaining", Screen());
            Do("click ContinueUIManager.BackerContinue_OnClick");
        }
        Assert.False(Offer().BackerContinueButton.activeSelf);

        Over();
        // Leaving backer from the game over options hides the banner and logs action False. After
        // the rerun, one loop takes credits from 2 to 3, a single credit, and the offer shows the
        // backer button again with no free continue.
        Do("click GameOverUIManager.Options_OnClick", "wait 0.1", "click OptionsManager.Backertoggle", "click OptionsManager.Close_OnClick", "click GameOverUIManager.Rerun");
        Assert.False(HZBannerAd.Showing);
        Assert.Equal("False", Analytics.Events.Last(e => e.Name == "Backer").Parameters["EventAction"]);
        Until(() => GM.loops == 1);
        Assert.Equal(3, DBManager.GetFunds("credits"));
        ContinueUIManager c = Offer();
        Assert.Equal((true, false), (c.BackerButton.activeSelf, c.BackerContinueButton.activeSelf));
    }

    [Fact]
    public void AdsRebuildTheBannerOnATurnShowAnInterstitialAfterEnoughGamesAndCallBackTheVideo()
    {
        // The scene is loaded once, the backer pref is saved, and then the scene is loaded again,
        // so the second load starts with the pref already set.
        Example.MainScene.Load(Data);
        PlayerPrefs.SetInt("BackerPref", 1);
        PlayerPrefs.Save();
        // Started in landscape, the banner is built at once, as in portrait.
        Example.MainScene.Load(Data);
        UnityEngine.Screen.orientation = ScreenOrientation.LandscapeLeft;
        Do("wait 0.1");
        Assert.True(HZBannerAd.Showing);
        ToMenu();
        Assert.True(HZBannerAd.Showing);
        // Output lines from before the turns are skipped, so only the ad lines caused by the two
        // turns are checked. The first turn destroys the banner and shows it again, and two shown
        // lines in all mean both turns rebuilt it.
        int from = Lines.Count;
        Do("turn", "wait 0.1", "turn", "wait 0.1");
        Assert.Equal(new[] { "Ad: banner destroyed", "Ad: banner shown at bottom" }, Lines.Skip(from).Take(2));
        Assert.Equal(2, Lines.Skip(from).Count(l => l == "Ad: banner shown at bottom"));

        Do("click MenuUIManager.Start_OnClick");
        // Two free backer continues use up the allowance, so the third offer shows the ad button.
        Offer(); Do("click ContinueUIManager.BackerContinue_OnClick");
        Offer(); Do("click ContinueUIManager.BackerContinue_OnClick");
        ContinueUIManager c = Offer();
        Assert.True(c.AdGameObject.activeSelf);
        // A skipped video gives no reward: the post-ad panel stays hidden and audio is not left
        // paused.
        HZIncentivizedAd.PlayerSkips = true;
        Do("click ContinueUIManager.ShowAd");
        Assert.Contains("Ad: rewarded video shown, skipped", Lines);
        Assert.False(AudioController.Paused);
        Assert.False(c.PostAdHolder.activeSelf);
        Over();
        Do("click GameOverUIManager.Rerun");
        Over();
        Do("click GameOverUIManager.Rerun");
        Over();
        // Three game overs in a row have not shown an interstitial by themselves.
        Assert.DoesNotContain("Ad: interstitial shown", Lines);
        // The first menu after three games fetches one; the next shows it.
        Do("click GameOverUIManager.Home", "wait 2", "click MenuUIManager.Options_OnClick", "wait 0.1", "click OptionsManager.Close_OnClick", "wait 2");
        Assert.Contains("Ad: interstitial shown", Lines);
        // Showing the interstitial resets the games-played count to 0.
        Assert.Equal(0, AdManager.Instance.GamesPlayed);

        // A video asked for while none is ready is waited for, then its reward called back.
        HZIncentivizedAd.PlayerSkips = false;
        HZIncentivizedAd.FetchSeconds = 1;
        int funds = DBManager.GetFunds("credits");
        // The first click plays a video that is already ready, paying 20 credits by 0.5 seconds,
        // well inside the 1-second fetch. The second click finds none ready and is paid once the
        // fetch ends, making 40.
        Do("click MenuUIManager.Shop_OnClick", "click ShopUIManager.ViewAd", "click ShopUIManager.ViewAd", "wait 0.5");
        Assert.Equal(funds + 20, DBManager.GetFunds("credits"));
        Do("wait 1");
        Assert.Equal(funds + 40, DBManager.GetFunds("credits"));
        // Asked for twice while none is ready, one video is shown.
        Do("click ShopUIManager.ViewAd", "click ShopUIManager.ViewAd", "wait 3");
        // The two clicks made while none was ready pay 20 only once, for 60 in all.
        Assert.Equal(funds + 60, DBManager.GetFunds("credits"));
    }

    [Fact]
    public void SmallPartsLeaderboardPanelFlashFloorLightAndBestLabel()
    {
        Example.MainScene.Load(Data);
        // The highscore is set before the 8-second wait ends, so the menu's Best label reads 7.
        PlayerPrefs.SetInt("Highscore", 7);
        Do("wait 8");
        Assert.Contains("Best: 7", Screen());
        var board = Find<LeaderUIManager>();
        Color col = GM.GlowColors[0];
        Assert.Equal(col, board.header.color);
        // The leaderboard panel takes the first glow colour: the header at full alpha and the
        // background at alpha 0.6.
        Assert.Equal(new Color(col.r, col.g, col.b, 0.6f), board.background.color);
        // Home as the opening clip's end calls it, then close plays the clip back to Home again.
        Do("click LeaderUIManager.Home", "click LeaderUIManager.close", "wait 0.1");
        Assert.Null(Find<LeaderUIManager>());

        // Twenty samples taken 0.05 seconds apart cover one second, and within it the flash alpha
        // must dip under 0.2 and rise over 0.8.
        var flash = Find<flash>().Flash.GetComponent<Image>();
        var alphas = Enumerable.Range(0, 20).Select(i => { Do("wait 0.05"); return flash.color.a; }).ToList();
        Assert.True(alphas.Min() < 0.2f && alphas.Max() > 0.8f);
        Transform floor = GM.floorLight.transform;
        // Over another second the floor light's local y must go below -0.45 but not below -0.6,
        // and rise above -0.15; a buzz sound has also played by then.
        var heights = Enumerable.Range(0, 20).Select(i => { Do("wait 0.05"); return floor.localPosition.y; }).ToList();
        Assert.True(heights.Min() < -0.45f && heights.Max() > -0.15f && heights.Min() >= -0.6f);
        Assert.Contains("buzz", AudioController.PlayedSounds);
    }
}
