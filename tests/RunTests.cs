// A run: start, jumps, loops through the gate, the tutorial, death and the continue offer,
// continuing, and pausing.
using System;
using System.Linq;
using InControl;
using SIS;
using UnityEngine;
using UnitySocial;
using Xunit;

public class RunTests : SceneTest
{
    GameManager Game => GameManager.Instance;
    PlayerLooper Runner => GameManager.Instance.player;
    /// <summary>
    /// Z is the runner's world z, which these tests read as progress through a loop; it stays at 0
    /// while a continue count runs.
    /// </summary>
    float Z => Runner.transform.position.z;
    ContinueUIManager Offer => UnityEngine.Object.FindObjectOfType<ContinueUIManager>();
    /// <summary>
    /// This picks the block array that matches the active block object. With one set active at a
    /// time, as the start test checks, that is the set in play.
    /// </summary>
    GameObject[] BlockSet => Game.dropper.BlocksObjs[0].activeSelf ? Game.dropper.Blocks : Game.dropper.Blocks1;

    /// <summary>
    /// Prefs saved before the scene loads, as a previous session left them.
    /// </summary>
    void Saved(params (string key, int value)[] prefs)
    {
        Engine.Reset(Data);
        foreach (var (key, value) in prefs)
        {
            PlayerPrefs.SetInt(key, value);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// n loops played as a player plays them: one tap a loop, by where the player is. The feet
    /// clear a block's top from about 1.8 to 7.7 units past the tap, so the tap comes 4.85 units
    /// short of the middle of the block set.
    /// </summary>
    void Loops(int n)
    {
        GameObject[] set = BlockSet;
        // For example, blocks from z 10 to 20 give a middle of 15 and a tap at 10.15. The value is
        // worked out once, from the set in play when the method is called.
        float tapAt = (set.Min(b => b.transform.position.z) + set.Max(b => b.transform.position.z)) / 2 - 4.85f;
        // The target is fixed from the loop count at entry, so n is counted from where the run
        // stands, not from zero.
        for (int end = Game.loops + n; Game.loops < end;)
        {
            int loop = Game.loops;
            // This stops at the tap point, or earlier if the loop is counted before the runner
            // gets there.
            Until(() => Z >= tapAt || Game.loops > loop);
            // There is no tap once the loop has counted, so a late tap cannot start a jump in the
            // next loop.
            if (Game.loops == loop)
            {
                Do("tap");
            }
            // Waiting for the count before the next pass keeps one tap per loop.
            Until(() => Game.loops > loop);
        }
    }

    /// <summary>
    /// Frames until the continue offer has run out and game over shows.
    /// </summary>
    void ToGameOver()
    {
        Until(() => UnityEngine.Object.FindObjectOfType<GameOverUIManager>() != null);
    }

    [Fact]
    public void StartFromTheMenuStartsARunWithOneBlockSet()
    {
        ToMenu();
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<MenuUIManager>());
        Do("click MenuUIManager.Start_OnClick", "wait 0.5");
        Assert.Null(UnityEngine.Object.FindObjectOfType<MenuUIManager>());
        Assert.Contains("0", Screen());
        Assert.Contains("LOOPS", Screen());
        Assert.Single(Game.dropper.BlocksObjs, b => b.activeSelf);
        Assert.False(Runner.IsDead);
        // Half a second after the start the runner is between 3.5 and 4 on z.
        Assert.InRange(Z, 3.5f, 4f);
    }

    [Fact]
    public void TapJumpsFromTheFloorAndSwipeJumpsWhenGesturesAreOn()
    {
        StartRun();
        Do("tap", "wait 0.2");
        Assert.True(Runner.transform.position.y > 1.5f);
        // A tap while still in the air adds no jump, so after landing the count is 1.
        Do("tap");
        Until(() => AudioController.PlayedSounds.Contains("land"));
        Assert.Equal(1, Game.jumps);
        // With gestures on, a tap no longer jumps but an upward swipe held for 0.02 seconds does,
        // making 2.
        Runner.gestures = true;
        Do("tap", "wait 0.1");
        Assert.Equal(1, Game.jumps);
        InputManager.ActiveDevice.Direction.Set(0, 1);
        Do("wait 0.02");
        InputManager.ActiveDevice.Direction.Set(0, 0);
        Assert.Equal(2, Game.jumps);
        // The 100-jumps achievement stores the raw jump count, 2, while first jump reports full
        // progress, 100.
        Assert.Equal(2, PlayerPrefs.GetInt("AC_100jumps_Completed"));
        Assert.Equal(2, Social.Progress["gp_100jumps"]);
        Assert.Equal(100, Social.Progress["gp_firstjump"]);
    }

    [Fact]
    public void EachLoopCountsPaysSpeedsUpAndDropsABlockWithColourAndBestAndTheFiftyLook()
    {
        // The saved best of 5 lets loop 5 tie it and loop 6 beat it. With Tutorial saved as 2, no
        // hints interrupt the loops as they do in the tutorial test.
        Saved(("Highscore", 5), ("Tutorial", 2));
        StartRun();
        GameObject[] set = BlockSet;
        looperGate g = Game.looperGateObj.GetComponent<looperGate>();
        Loops(1);
        Assert.Equal("1", g.loops.text);
        Assert.Equal("LOOP", g.loopText.text);
        Assert.Equal("1", Game.creditText.text);
        // Speed grows by 0.018 a loop: 1 + 1 × 0.018 = 1.018 here, and 1 + 50 × 0.018 = 1.9 at
        // loop 50.
        Assert.Equal(1.018f, Time.timeScale, 4);
        Do("wait 0.3");
        // 0.3 seconds after the loop, the first block of the set has dropped to y 0.5.
        Assert.Equal(0.5f, set[0].transform.position.y, 2);
        Color first = Game.glowCol;
        Loops(3);
        // Loops 2 to 4 keep the first glow colour. Loop 5, the saved best, switches to the second
        // colour and sets both loop-5 achievements.
        Assert.Equal(first, Game.glowCol);
        Assert.Equal(0, PlayerPrefs.GetInt("AC_loop5_Completed"));
        Loops(1);
        Assert.Contains("LOOPS - YOUR BEST", Screen());
        Assert.Equal(Game.GlowColors[1], Game.glowCol);
        Assert.Equal(1, PlayerPrefs.GetInt("AC_loop5_Completed"));
        Assert.Equal(1, PlayerPrefs.GetInt("AC_loop5clean_Completed"));
        Loops(1);
        // Loop 6 beats the best, so the YOUR BEST label goes and the highscore sound plays.
        Assert.DoesNotContain("LOOPS - YOUR BEST", Screen());
        Assert.Contains("highscore", AudioController.PlayedSounds);
        Loops(43);
        // By loop 49 every block of the set has dropped and the particles are on, but the 50-loop
        // gloves are not yet worn.
        Assert.All(set, b => Assert.Equal(0.5f, b.transform.position.y, 2));
        Assert.True(Game.particles.activeSelf);
        Assert.NotSame(Runner.gloves50, Runner.Arm1.sharedMaterial);
        Loops(1);
        Assert.Equal("50", g.loops.text);
        Assert.Equal(1.9f, Time.timeScale, 3);
        // One credit a loop for a non-backer makes 50 credits at loop 50. There the particles
        // switch to the 50 set and both arms wear the 50 gloves.
        Assert.Equal(50, DBManager.GetFunds("credits"));
        Assert.Equal(1, PlayerPrefs.GetInt("AC_loop50_Completed"));
        Assert.False(Game.particles.activeSelf);
        Assert.True(Game.particles50.activeSelf);
        Assert.Same(Runner.gloves50, Runner.Arm1.sharedMaterial);
        Assert.Same(Runner.gloves50, Runner.Arm2.sharedMaterial);
    }

    [Fact]
    public void TutorialHintsOnLoopsOneAndTwoSlowTimeUntilTappedAndADeathClearsThem()
    {
        StartRun();
        TutorialManager t = Game.TutorialManager;
        // With no saved Tutorial pref, the first hint shows during loop 1 and slows time to 0.6.
        Until(() => t.tutorialMessaage.gameObject.activeSelf);
        Assert.Equal(1, Game.loops);
        Assert.Contains("TAP TO JUMP", Screen());
        Assert.Equal(0.6f, Time.timeScale);
        // Dismissing the hint restores the loop speed, 1.018 after one loop, and saves Tutorial as
        // 1.
        Do("click TutorialManager.tutGo");
        Assert.DoesNotContain("TAP TO JUMP", Screen());
        Assert.Equal(1.018f, Time.timeScale, 4);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial"));
        Do("tap");
        Until(() => Game.loops == 2);
        // Over the first block again, through the hint's trigger.
        Until(() => Z > 2);
        Do("tap");
        // The second hint slows time again. The death that follows hides it, sets time to 1 and
        // leaves Tutorial at 1.
        Until(() => t.tutorialMessaage.gameObject.activeSelf);
        Assert.Contains("DON'T TOUCH THE BLOCKS", Screen());
        Assert.Equal(0.6f, Time.timeScale);
        Until(() => Runner.IsDead);
        Assert.False(t.tutorialMessaage.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial"));
    }

    [Fact]
    public void ABlockEndsTheRunOnceAndTheOfferCountsDownPausingForTheShopThenGameOver()
    {
        StartRun();
        Until(() => Runner.IsDead);
        // The offer opens with a count of 3 and a 5-credit price.
        ContinueUIManager offer = Offer;
        Assert.Equal("3", offer.CountdownText.text);
        Assert.Contains("5 Credits", Screen());
        // A second block touched while dead.
        Game.dropper.BlocksObjs.First(b => b.activeSelf).transform.GetChild(3).position = Runner.transform.position;
        // After 1.2 seconds the second touch has made no second offer and no second crash sound,
        // while the count has reached 2.
        Do("wait 1.2");
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ContinueUIManager>());
        Assert.Single(AudioController.PlayedSounds, "crash");
        Assert.Equal("2", offer.CountdownText.text);
        Do("wait 1");
        Assert.Equal("1", offer.CountdownText.text);
        // Buying here opens the shop instead of continuing: credits read 1 afterwards, the offer's
        // panel hides and its count stops, so 3 seconds pass with no game over.
        Do("click ContinueUIManager.BuyRetry_OnClick");
        Assert.Equal(1, DBManager.GetFunds("credits"));
        Assert.False(offer.ContinueHolder.activeSelf);
        Do("wait 3");
        Assert.Contains("CLOSE", Screen());
        Assert.Null(UnityEngine.Object.FindObjectOfType<GameOverUIManager>());
        // Closing the shop shows the offer again with its count restarted at 3, and it runs out to
        // game over 3 seconds later.
        Do("click ShopUIManager.CloseShop", "wait 0.6");
        Assert.DoesNotContain("CLOSE", Screen());
        Assert.True(offer.ContinueHolder.activeSelf);
        Assert.Equal("3", offer.CountdownText.text);
        Do("wait 2");
        Assert.Equal("1", offer.CountdownText.text);
        Do("wait 1");
        Assert.Null(Offer);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<GameOverUIManager>());
    }

    [Fact]
    public void PayingContinuesAfterACountAtTheSpeedReachedBeforeTheDeath()
    {
        // As a backer each loop pays 2 credits, so three loops give 6.
        Saved(("BackerPref", 1), ("Tutorial", 2));
        StartRun();
        Loops(3);
        Assert.Equal(6, DBManager.GetFunds("credits"));
        Until(() => Runner.IsDead);
        Assert.Equal(1f, Time.timeScale);
        // The 5-credit continue leaves 1 credit and removes the offer within 0.02 seconds. A count
        // from 3 follows, with the runner held at z 0.
        Do("click ContinueUIManager.BuyRetry_OnClick", "wait 0.02");
        Assert.Null(Offer);
        Assert.Equal(1, DBManager.GetFunds("credits"));
        Assert.Equal("3", Game.continueCount.text);
        Do("wait 1.1");
        Assert.Equal("2", Game.continueCount.text);
        Do("wait 1");
        Assert.Equal("1", Game.continueCount.text);
        Assert.Equal(0f, Z);
        Do("wait 1");
        Assert.False(Game.continueObj.activeSelf);
        // When the count ends, the speed reached before the death comes back: 1 + 3 × 0.018 =
        // 1.054.
        Assert.Equal(1.054f, Time.timeScale, 4);
        Do("wait 0.2");
        Assert.False(Runner.IsDead);
        Assert.True(Z > 1);
        // Two more loops reach 5, which sets the loop-5 achievement but not the clean one, since a
        // continue was used.
        Loops(2);
        Assert.Equal(1, PlayerPrefs.GetInt("AC_loop5_Completed"));
        Assert.Equal(0, PlayerPrefs.GetInt("AC_loop5clean_Completed"));
        Until(() => Runner.IsDead);
        // The next offer's price has doubled to 10 credits.
        Assert.Contains("10 Credits", Screen());
    }

    [Fact]
    public void PauseStopsTimeAndResumeCountsDownThenPlaysAtTheSavedSpeed()
    {
        Saved(("Tutorial", 2));
        StartRun();
        Loops(1);
        float z = Z;
        // Pause sets the time scale to 0, so the runner's z stays put.
        Do("pause", "wait 1");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(z, Z);
        Do("resume", "wait 0.5");
        Assert.Equal("3", Game.continueCount.text);
        Do("wait 1");
        Assert.Equal("2", Game.continueCount.text);
        // Pausing and resuming in the middle of the count restarts it from 3.
        Do("pause", "resume", "wait 0.5");
        Assert.Equal("3", Game.continueCount.text);
        Do("wait 1");
        Assert.Equal("2", Game.continueCount.text);
        Do("wait 1");
        Assert.Equal("1", Game.continueCount.text);
        Assert.Equal(z, Z);
        Do("wait 1");
        Assert.False(Game.continueObj.activeSelf);
        // The count ends at the speed saved at pause, 1.018 after one loop, and the runner moves
        // on.
        Assert.Equal(1.018f, Time.timeScale, 4);
        Do("wait 0.1");
        Assert.True(Z > z);
        // On the continue offer nothing is playing, so a resume starts no count.
        Until(() => Runner.IsDead);
        Do("pause", "resume", "wait 0.1");
        Assert.False(Game.continueObj.activeSelf);
        Assert.NotNull(Offer);
    }

    [Fact]
    public void AShorterCleanRunAfterARestartKeepsTheSavedCleanBest()
    {
        // Saved bests of 2 meet a one-loop run. The clean best pref stays 2, and the session event
        // reports loops of 1 with a clean_score of 2, the saved value rather than the run's.
        Saved(("Highscore", 2), ("BestCleanScorePref", 2), ("Tutorial", 2));
        StartRun();
        Loops(1);
        ToGameOver();
        Assert.Equal(2, PlayerPrefs.GetInt("BestCleanScorePref"));
        Assert.Equal(1, PlaySession.Events.Single()["loops"]);
        Assert.Equal(2, PlaySession.Events.Single()["clean_score"]);
    }

    [Fact]
    public void ArmsReachIdleInHalfASecondAfterHomeButTakeLongerWhenSwitchedOnInOptions()
    {
        Vector3 idle = new Vector3(0, -0.446f, 0.341f);
        StartRun();
        Transform arms = Runner.Arms.transform;
        ToGameOver();
        // At game over the arms are more than 0.5 away from idle, and after Home they reach it
        // within 0.6 seconds.
        Assert.True(Vector3.Distance(arms.localPosition, idle) > 0.5f);
        Do("click GameOverUIManager.Home", "wait 0.6");
        Assert.True(Vector3.Distance(arms.localPosition, idle) < 0.001f);
        Do("click MenuUIManager.Options_OnClick", "wait 0.1", "click OptionsManager.HandsToggle", "wait 2.1");
        Assert.False(arms.gameObject.activeSelf);
        // Switched back on from options, the arms are still over 0.05 away after 0.6 seconds and
        // reach idle only after a further second.
        Do("click OptionsManager.HandsToggle", "wait 0.6");
        Assert.True(Vector3.Distance(arms.localPosition, idle) > 0.05f);
        Do("wait 1");
        Assert.True(Vector3.Distance(arms.localPosition, idle) < 0.001f);
    }
}
