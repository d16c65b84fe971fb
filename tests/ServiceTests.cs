/*
 * Drives the main and runner scenes through the SceneTest helpers and checks what comes out of
 * achievement progress, leaderboard scores, error reports, the promotion, safe-area layout and
 * runner physics; a last class checks a curve on its own. The web service tests point ScoreManager
 * at a TestServer and read each posted form back with Sent, while the platform side is read from
 * the Social fields. A second load inside one test reuses the same Data folder, so values saved
 * before "quit" are read by the next load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalriZo;
using MeldeRio;
using SelriniaReporter;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class ServiceTests : SceneTest
{
    [Fact]
    public void AchievementProgressIsKeptAcrossARestartAndThePanelsShow()
    {
        // The scene is loaded without waiting, so the description added next is already registered
        // when the menu and the panels run.
        MainScene();
        Social.AchievementDescriptions.Add(new AchievementDescription("gp_firstjump", "First Jump", "", ""));
        // The single tap in the run is the first jump: firstjump completes and 100jumps counts 1
        // of 100, which is 1 percent.
        Do("wait 8", "click MenuUIManager.Start_OnClick", "wait 1", "tap", "wait 0.5");
        Assert.Equal(100, Social.Progress["gp_firstjump"]);
        Assert.Equal(1, Social.Progress["gp_100jumps"]);
        Do("quit");
        // Counts written straight to PlayerPrefs after the quit are what the next load reads as
        // saved progress.
        PlayerPrefs.SetInt("AC_100jumps_Completed", 29);
        PlayerPrefs.SetInt("AC_1000jumps_Completed", 9);
        PlayerPrefs.Save();

        // The platform holds the percentage that was reported for 9 of 1000: none of it is lost.
        MainScene();
        // 9 / 1000.0 * 100 = 0.9 percent.
        Social.Progress["gp_1000jumps"] = 9 / 1000.0 * 100;
        Do("wait 8", "click MenuUIManager.Leader_OnClick", "click MenuUIManager.Achieve_OnClick");
        Assert.Equal(1, Social.LeaderboardUIShown);
        List<string> screen = Screen();
        // Only gp_firstjump has a description, so it is printed by name and the other rows by id;
        // 0.9 percent shows as 0%.
        Assert.Contains(screen, l => l.Contains("First Jump 100%\n100jumps 29%\n1000jumps 0%"));
        Assert.Equal(0.9, ScoreManager.Instance.GetAchievement("1000jumps").PercentageComplete(), 9);
        // The entry set at 106 is the only one, so the reload and the panels pass no progress to
        // the platform.
        Assert.Single(Social.Progress);
        // Progress stops at the target.
        ScoreManager.Instance.IncrementAchievement("100jumps", 75);
        Assert.True(ScoreManager.Instance.GetAchievement("100jumps").IsComplete());
    }

    [Fact]
    public void WebServiceGetsScoresAndAchievementsOneAtATimeAfterProgressIsFetched()
    {
        // The progress download returns firstjump at 0 and 100jumps at 50; every other path gets
        // Ok.
        using var service = new TestServer();
        service.Answer = (path, form) => path.EndsWith("getAchievements")
            ? "{\"response\":{\"achievements\":[{\"achievement_id\":\"firstjump\",\"percent_completed\":0},"
              + "{\"achievement_id\":\"100jumps\",\"percent_completed\":50}]},\"error\":{\"code\":0}}"
            : TestServer.Ok;
        // The jump happens before a service is set, so local progress is firstjump 100 and
        // 100jumps 1.
        StartRun();
        Do("wait 1", "tap", "wait 0.5");
        // The URL is set before the user id, so the fetch that follows the id goes to this server.
        ScoreManager.Instance.BaseServiceUrl = service.Url;
        ScoreManager.Instance.SetUserId("u7");
        Do("wait 1");
        // Lower server progress (firstjump) is re-reported.
        Assert.Equal(new[] { "firstjump" }, Jumps(service));
        Assert.Equal("100", service.Sent("reportAchievement", "percent_complete")[0]);
        // The server's 50 is above the local 1, so it is taken locally and not reported back.
        Assert.Equal(50, ScoreManager.Instance.GetAchievement("100jumps").PercentageComplete());

        Do("tap", "wait 1");
        // The second jump reports all four jump achievements in this order, and 100jumps moves
        // from 50 to 51.
        Assert.Equal(new[] { "firstjump", "100jumps", "1000jumps", "10000jumps" }, Jumps(service));
        // Zip pairs each report's id with its percent by position.
        Assert.Contains(("100jumps", "51"), service.Sent("reportAchievement", "achievement_id").Zip(service.Sent("reportAchievement", "percent_complete")));
        Assert.Equal(51, Social.Progress["gp_100jumps"]);

        // The run ends by itself; scores go to three boards in this order, and the platform gets
        // the same values under gp_ ids.
        Do("wait 14");
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<GameOverUIManager>());
        Assert.Equal(new[] { "Loops", "Streak", "CleanLoops" }, service.Sent("reportScore", "leaderboard_id"));
        Assert.Equal(new[] { "gp_Loops", "gp_Streak", "gp_CleanLoops" }, Social.ReportedScores.Select(s => s.BoardId));
        Assert.Equal(service.Sent("reportScore", "score"), Social.ReportedScores.Select(s => s.Score.ToString()));
        // Handle adds to Posts on other threads, so reads lock on it.
        lock (service.Posts)
        {
            // The download is the first post, and every post carries the user id.
            Assert.Equal("/scores/getAchievements", service.Posts[0].Path);
            Assert.All(service.Posts, p => Assert.Equal("u7", p.Form["user_id"]));
        }
        // TestServer holds each answer for 30 ms, so a count of 1 means no two posts to one path
        // overlapped.
        Assert.Equal(1, service.MostAtOnce);

        // A fraction is scaled to the board's decimal places and rounded; a time counts whole units.
        LeaderboardStore streak = ScoreManager.Instance.GetLeaderboard("Streak");
        // With two decimal places, 0.29 × 100 = 29.
        streak.ScoreFormatDecimalPlaces = 2;
        ScoreManager.Instance.ReportScore("Streak", 0.29f);
        Assert.Equal(29, streak.Score);
        // 570 ms in centiseconds is 57.
        streak.ScoreIds.ForEach(s => s.TimeFormat = LeaderboardScoreTimeFormats.Centiseconds);
        ScoreManager.Instance.ReportScore("Streak", TimeSpan.FromMilliseconds(570));
        Assert.Equal(57, streak.Score);
    }

    [Fact]
    public void AFailedDownloadHoldsNoReportsAndAFailedReportDropsTheHeadAndTheNextResumesTheRest()
    {
        string gone;
        // The listener is closed at once, so this URL refuses connections.
        using (var closed = new TestServer()) gone = closed.Url;
        using var service = new TestServer();
        bool failed = false;
        // Only the first reportAchievement gets error code 3; after that every post gets Ok.
        service.Answer = (path, form) =>
        {
            if (!path.EndsWith("reportAchievement") || failed) return TestServer.Ok;
            failed = true;
            return "{\"error\":{\"code\":3,\"message\":\"busy\"}}";
        };
        StartRun();
        // The progress download finds no service; reports go once it is back.
        ScoreManager.Instance.BaseServiceUrl = gone;
        ScoreManager.Instance.SetUserId("u7");
        Do("wait 0.2");
        ScoreManager.Instance.BaseServiceUrl = service.Url;
        Do("wait 0.3", "tap", "wait 0.3");
        // The failed first report stops the rest; the other jump reports stay queued and nothing
        // reaches the platform.
        Assert.Equal(new[] { "firstjump" }, Jumps(service));
        Assert.Empty(Social.Progress);

        // The next change (a loop) starts reporting again; the jumps still queued must go too.
        Do("wait 3");
        Assert.Contains("firstloop", service.Sent("reportAchievement", "achievement_id"));
        // firstjump is not sent again, so the failed head was dropped rather than retried.
        Assert.Equal(new[] { "firstjump", "100jumps", "1000jumps", "10000jumps" }, Jumps(service));
        Assert.Equal(1, Social.Progress["gp_100jumps"]);
    }

    [Fact]
    public void AnUnreachablePromotionClosesAndStaysClosedWhenTheMenuAsksForIt()
    {
        ToMenu();
        var promo = MelviRo.SelriniaPromo.Instance;
        // The promotion is left marked ready with no canvas, its player stopped, audio neither
        // muted nor paused and the loading canvas hidden.
        Assert.True(promo.VideoReady);
        Assert.True(promo.Canvas == null);
        Assert.False(promo.GetComponent<UnityEngine.Video.VideoPlayer>().isPlaying);
        Assert.False(AudioController.SoundMuted || AudioController.Paused);
        Assert.False(GameManager.Instance.UIManager.UICanvasLoading.activeSelf);
    }

    [Fact]
    public void AnErrorLoggedIsReportedWithTheAppVersion()
    {
        ToMenu();
        // A warning makes no report; only the error does.
        Debug.LogWarning("low memory");
        Debug.LogError("texture missing");
        SentReport report = Assert.Single(SelriniaReportClient.Reports);
        Assert.Equal("texture missing", report.Message);
        Assert.Equal(CurrentBundleVersion.Version, report.ApplicationVersion);
    }

    [Fact]
    public void RunnerJumpsBoostsLandsWithAShakeAndRecyclesSegments()
    {
        Example.RunnerScene.Load(Data);
        var player = UnityEngine.Object.FindObjectOfType<Player>();
        var body = player.GetComponent<Rigidbody>();
        bool boosted = false;
        // Each frame ORs in the boost state, since it is on only during the hold and off again
        // when the hold returns.
        Action<float> watch = _ => boosted |= player.boostOn.activeSelf;
        Engine.Updated += watch;
        try
        {
            // Off the end of the start piece, over the gap onto the next, higher than 2.4 above it.
            Do("wait 1.4", "tap");
            Assert.True(body.velocity.y > 4);
            Do("wait 0.1", "hold 0.3");
        }
        finally
        {
            // Removed in finally so a failed assert leaves no handler on Engine.Updated for later
            // tests.
            Engine.Updated -= watch;
        }
        Assert.True(boosted);
        Assert.False(player.boostOn.activeSelf);
        // After the hold, forward speed is 5 to one decimal while the camera is still widened and
        // drawn in; drag is 50 for a moment and 0 a tenth of a second later.
        Assert.Equal(5, body.velocity.z, 1);
        Assert.True(Camera.main.fieldOfView > 80 && Camera.main.transform.localPosition.z > -0.75f);
        Assert.Equal(50, body.drag);
        Do("wait 0.1");
        Assert.Equal(0, body.drag);
        // The shake comes only once the player lands, within the following second, when the field
        // of view is back at 60.
        Assert.Equal(0, Thinksquirrel.Utilities.CameraShake.Shakes);
        Do("wait 1");
        Assert.Equal(1, Thinksquirrel.Utilities.CameraShake.Shakes);
        Assert.Equal(60, Camera.main.fieldOfView, 1);

        // Each starting segment's z keyed by the object; a destroyed Unity object compares equal
        // to null, so removed ones show as null keys.
        Dictionary<Segment, float> first = UnityEngine.Object.FindObjectsOfType<Segment>().ToDictionary(s => s, s => s.transform.position.z);
        Do("wait 8");
        Segment[] now = UnityEngine.Object.FindObjectsOfType<Segment>();
        // Five segments stay alive, the furthest more than 20 past the distance travelled.
        Assert.Equal(5, now.Length);
        Assert.True(now.Max(s => s.transform.position.z) > Player.distanceTravelled + 20);
        // RecycleOffset 10: each one left that far behind is gone.
        Assert.Contains(first, p => p.Key == null);
        // Each segment whose z plus 10 lies behind the distance travelled is destroyed.
        Assert.All(first.Where(p => p.Value + 10 < Player.distanceTravelled), p => Assert.True(p.Key == null));
        Assert.Null(GameObject.Find("StartPiece(Clone)"));

        // Tilted in the air, the player is pulled along its own down axis.
        Do("tap", "wait 0.3");
        player.transform.rotation = Quaternion.Euler(30, 0, 0);
        Vector3 before = body.velocity;
        Do("wait 0.02");
        // 0.9998 is the cosine of about 1.1 degrees, so the velocity change in one frame points
        // along the tilted down axis.
        Assert.True(Vector3.Dot((body.velocity - before).normalized, -player.transform.up) > 0.9998f);
    }

    [Fact]
    public void ThePageIsFittedToTheSafeAreaAndTheIPhoneXIsKnown()
    {
        MainScene();
        (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.safeArea) = (1125, 2436, new Rect(0, 102, 1125, 2202));
        Do("wait 0.05");
        RectTransform page = UnityEngine.Object.FindObjectOfType<SetCanvasSize>().PageContent;
        Assert.Equal(new Vector2(0, 102 / 2436f), page.anchorMin);
        // The top edge is 102 + 2202 = 2304.
        Assert.Equal(new Vector2(1, 2304 / 2436f), page.anchorMax);
        Do("turn", "wait 0.05");
        // After the turn the top anchor is back at 1.
        Assert.Equal(new Vector2(1, 1), page.anchorMax);
        try
        {
            // The first two models count as this phone, the third does not.
            Assert.Equal(new[] { true, true, false }, new[] { "iPhone10,3", "iPhone10,6", "iPhone11,2" }
                .Select(m => { SystemInfo.deviceModel = m; return SetCanvasSize.IsiPhoneX(); }));
        }
        finally
        {
            // Reset in finally so later tests see the host's model.
            SystemInfo.deviceModel = "Host";
        }
    }

    /// <summary>
    /// Only ids containing "jump", in posting order.
    /// </summary>
    static List<string> Jumps(TestServer s) => s.Sent("reportAchievement", "achievement_id").Where(i => i.Contains("jump")).ToList();

    void MainScene() => Example.MainScene.Load(Data);
}

/// <summary>
/// The three control points at the origin with the end at (10, 0, 0) give x = 10 t^3.
/// </summary>
public class BezierTests
{
    [Fact]
    public void APointIsAtAnEvenFractionOfTheLength()
    {
        // x = 10 t^3: the curve parameter runs unevenly along the line.
        var curve = new LTBezier(Vector3.zero, Vector3.zero, Vector3.zero, new Vector3(10, 0, 0), 0.01f);
        Assert.Equal(10, curve.length, 3);
        // A point at half the length has x = 5, where the raw parameter 0.5 would give 10 × 0.125
        // = 1.25.
        Assert.Equal(5, curve.point(0.5f).x, 2);
        Assert.Equal(2.5f, curve.point(0.25f).x, 2);
        Assert.Equal(10, curve.point(1).x, 3);
    }
}
