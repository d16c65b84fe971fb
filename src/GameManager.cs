/*
 * Runs the round life cycle of a Unity looping runner. Awake publishes a static Instance and
 * forwards error logs, and Start loads saved settings, then waits for a promo video flag before
 * calling Intro. Intro, Initiate and StartGame each reset the loop count, colour index and speed,
 * and recolour the shared glow materials. Looped runs per completed loop: it raises
 * Time.timeScale, awards credits and cycles colours every fifth loop. KillPlayer ends a round
 * either by recording scores or by offering a paid continue, whose three-step countdown ends in
 * ContinueGo restoring the saved speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CalriZo;
using SelriniaReporter;
using MeldeRio;
using SIS;
using UnityEngine;
using UnitySocial;
using UnityEngine.UI;
 
public class GameManager : MonoBehaviour
{
    public floorBright floorLight;
    public ThumbnailManager ThumbnailManager;
    public PlayerLooper player;
    public GameObject WorldFloor;
    public uiManager UIManager;

    /// <summary>
    /// Guards KillPlayer so death handling runs once until one of the start methods or ContinueGo
    /// sets it false again.
    /// </summary>
    private bool gameover;
    /// <summary>
    /// Loops completed in the current round; it drives the colour change every fifth loop, the
    /// loop-50 effects and the scores saved in getHighScore.
    /// </summary>
    public int loops;
    public int bestLoops;
    public Color glowCol;
    public Material light_1;
    public Material electric;

    public GameObject Glow;
    public Color[] GlowColors;
    public GameObject particles;
    public GameObject particles50;

    public Light Directional;

    public GameObject looperGateObj;
    /// <summary>
    /// Fetched from looperGateObj in Start; Intro calls intro on it, while Initiate and StartGame
    /// call restart.
    /// </summary>
    private looperGate _looperGate;
    
    /// <summary>
    /// Index into GlowColors. Each start method resets it to 0, and Looped advances it every fifth
    /// loop, wrapping back to 0.
    /// </summary>
    private int _index;

    public Dropper dropper;

    /// <summary>
    /// Copied from Timing in Start and added to Time.timeScale on every loop; with 0.018, ten loops
    /// take the scale from 1 to 1.18.
    /// </summary>
    private float _remoteTimeScale;
    
    // changing timescale
    public float Timing = 0.018f;
    /// <summary>
    /// Starts at 1 each round and is incremented by Continue. A value of 1 marks a clean run, and
    /// the value also multiplies the continue cost.
    /// </summary>
    public int continues = 1;
    /// <summary>
    /// Countdown value shown on the continue ring; it is decremented on each tick and set back to 3
    /// when the countdown finishes or the app resumes.
    /// </summary>
    private int _conCount = 3;
    /// <summary>
    /// Latest speed reached in Looped, kept because KillPlayer drops the scale to 1; ContinueGo and
    /// resume restore it.
    /// </summary>
    private float _tempTime = 1f;
    
    // backer mode:
    public bool BackerActivated { get; set; }
    /// <summary>
    /// Set to 2 by SetBackerMode and StartGame; ShowContinue subtracts 2 minus this value from a
    /// backer's cost multiplier.
    /// </summary>
    public int BackerTurnLeft{ get; set; }
    
    // credits
    public Text creditText;
    public RectTransform creditUp, creditImage, creditBackerUp;
    /// <summary>
    /// Rest position of the +1/+2 popup, so each popup starts from the same place before rising.
    /// </summary>
    private Vector2 creditBackerUpPos;

    // toggle arms
    public bool ArmsOn = true;
    
    // continue
    public GameObject continueObj;
    public Image continueRing;
    public Text continueCount;
    
    //clean run number
    private int _cleanRun;
    
    // for tut:
    public int tutorialInt = 0;
    public TutorialManager TutorialManager;
    public BestManager Best;

    // for ads:
    public int bestrun;
    /// <summary>
    /// Loops since the last start or continue; KillPlayer folds it into bestrun, which is reported
    /// as Streak.
    /// </summary>
    private int _currentrun;
    public int jumps;

    /// <summary>
    /// Set in Awake to the most recently awakened GameManager.
    /// </summary>
    public static GameManager Instance { get; set; }
    
    /// <summary>
    /// True only while a round is live, so GamePaused ignores pause events in menus and after
    /// death.
    /// </summary>
    private bool _gamePlaying;
    
    /// <summary>
    /// StartGame sets this true; when it is false, ShowContinue lowers the cost multiplier by one.
    /// </summary>
    public bool ShowAds;

    [HideInInspector]
    public GameMode GameMode;

    /// <summary>
    /// Best loop count reached without a continue; it is loaded in Start and saved in getHighScore.
    /// </summary>
    private int _bestCleanScore;

    private void Awake()
    {
        Instance = this;

        Application.targetFrameRate = 60;
        
        // The backer flag is stored as an int 0/1, and a missing key reads as off.
        BackerActivated = PlayerPrefs.GetInt("BackerPref", 0) == 1;
        Application.logMessageReceived += HandleException;
    }

    /// <summary>
    /// Only Error and Exception entries are sent, with the app version attached; a new client is
    /// created for each message.
    /// </summary>
    private void HandleException(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            var client = new SelriniaReportClient("YOUR_REPORTER_APP_ID");
            client.ApplicationVersion = CurrentBundleVersion.Version;
            client.Send(message, stackTrace);
        }
    }



    // Use this for initialization
    IEnumerator Start()
    {
        // Each setting defaults to on when absent. Off means a volume of 0.01, not 0, and the 3D
        // category stays at 0.01 until Intro's floor tween completes.
        ArmsOn = PlayerPrefs.GetInt("ShowHands",1) == 1;
        var audioOn = PlayerPrefs.GetInt("music", 1) == 1;
        var sfxOn = PlayerPrefs.GetInt("sfx", 1) == 1;
        AudioController.SetCategoryVolume("music", audioOn ? 0.7f : 0.01f);
        AudioController.SetCategoryVolume("sfx", sfxOn ? 1f : 0.01f);
        AudioController.SetCategoryVolume("3D", 0.01f);
        
        continueObj.SetActive(false);
        _looperGate = looperGateObj.GetComponent<looperGate>();
        // A missing key reads as 0, which makes SetBest hide the Best display.
        bestLoops = PlayerPrefs.GetInt("Highscore");
        _bestCleanScore = PlayerPrefs.GetInt("BestCleanScorePref");
        SetBest();

        UIManager.UICanvasLoading.SetActive(true);
        ScoreManager.StartScoreManager();
        
        // Records the popup's resting spot and makes its text transparent until the first loop
        // shows it.
        creditBackerUpPos = creditBackerUp.anchoredPosition;
        creditBackerUp.GetComponent<Text>().color = new Color(1,1,1,0);


        
        _remoteTimeScale = Timing;

        MelviRo.SelriniaPromo.StartSelriniaPromo();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // Start runs as a coroutine, polling every 0.1 seconds while the loading canvas stays up;
        // Intro is called only once the promo reports VideoReady.
        while (!MelviRo.SelriniaPromo.Instance.VideoReady)
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        UIManager.UICanvasLoading.SetActive(false);
        Intro();
    }

    public void SetBest()
    {
        // Hidden while there is no high score yet, that is, while bestLoops is 0.
        Best.gameObject.SetActive(bestLoops > 0);
        Best.SetBest(bestLoops);
    }

    /// <summary>
    /// Saves the choice, resets the backer turns to 2 and shows or hides the banner. Intro's tween
    /// callback calls it again with the current value so the banner matches the saved state.
    /// </summary>
    public void SetBackerMode(bool backer)
    {
        GameAnalytics.Instance.LogEvent("Backer", backer.ToString());
        PlayerPrefs.SetInt("BackerPref", backer ? 1 : 0);
        BackerTurnLeft = 2;
        BackerActivated = backer;
        if (BackerActivated)
        {
            AdManager.Instance.ShowBanner();
        }
        else
        {
            AdManager.Instance.HideBanner();
        }
    }


    /// <summary>
    /// Attract sequence: the floor starts at z -15, then after a 4-second delay tweens to 6.21 over
    /// 1 second. Only then do the main menu, 3D audio, credit display and floor light appear,
    /// because the credit display is hidden further down in this method.
    /// </summary>
    public void Intro()
    {
        player.Ready = true;
        loops = 0;

        _index = 0;
        _tempTime = 1f;

        continues = 1;

        // Clears only z, keeping the player's x and y.
        player.transform.position = new Vector3(player.transform.position.x,player.transform.position.y,0);
        player.IsDead = false;

        player.PlayerIntro();
        
        WorldFloor.transform.localPosition = new Vector3(-1.18f,2.31f,-15);
        LeanTween.moveLocalZ(WorldFloor, 6.21f, 1f).setEase(LeanTweenType.easeInOutQuad).setDelay(4f).setOnComplete(() =>
        {
            SetBackerMode(BackerActivated);
            UIManager.LaunchMainMenu(false);
                
            var sfxOn = PlayerPrefs.GetInt("sfx", 1) == 1;
            AudioController.SetCategoryVolume("3D", sfxOn ? 1 : 0.01f);

            creditText.text = DBManager.GetFunds("credits").ToString();
            creditText.gameObject.SetActive(true);
            creditImage.gameObject.SetActive(true);

            floorLight.StartFloor();
        });
                
        gameover = false;
        _gamePlaying = false;

        // Because sharedMaterial is used, the change reaches every renderer sharing the glow
        // material; the same colour goes to both light materials, the directional light and the
        // player's hit colour.
        Glow.GetComponent<Renderer>().sharedMaterial.SetColor("_color", GlowColors[_index]);
        light_1.SetColor("_color", GlowColors[_index]);
        electric.SetColor("_color", GlowColors[_index]);
        Directional.color = GlowColors[_index];
        player.hitPatCol = GlowColors[_index];
        glowCol = GlowColors[_index];
        
        _looperGate.intro();
        
        creditText.gameObject.SetActive(false);
        creditImage.gameObject.SetActive(false);

        bestrun = 0;
        _currentrun = 0;
        jumps = 0;

        AudioController.PlayMusic("FutureWorld_Loading_Loop");
    }
    
    /// <summary>
    /// Same reset as Intro, but it also rebuilds the blocks, restarts the gate, switches back to
    /// the pre-50 particles and updates the credit text, without the floor tween or music.
    /// </summary>
    public void Initiate()
    {
        player.Ready = true;
        loops = 0;

        _index = 0;
        _tempTime = 1f;

        continues = 1;
        
        player.transform.position = new Vector3(player.transform.position.x,player.transform.position.y,0);
        dropper.InitiateBlocks();
        player.IsDead = false;
        player.PlayerInt();

        gameover = false;
        _gamePlaying = false;

        Glow.GetComponent<Renderer>().sharedMaterial.SetColor("_color", GlowColors[_index]);
        light_1.SetColor("_color", GlowColors[_index]);
        electric.SetColor("_color", GlowColors[_index]);
        Directional.color = GlowColors[_index];
        player.hitPatCol = GlowColors[_index];
        glowCol = GlowColors[_index];
        
        _looperGate.restart();

        bestrun = 0;
        _currentrun = 0;
        jumps = 0;

        particles.SetActive(true);
        particles50.SetActive(false);

        creditText.text = DBManager.GetFunds("credits").ToString();

    }

    /// <summary>
    /// Counts the displayed number toward the stored funds over 2 seconds, showing truncated
    /// values, then sets the exact stored value. With 10 shown and 13 stored, the text steps
    /// through 10, 11, 12 and 13. creditText must hold a number for float.Parse to succeed.
    /// </summary>
    public void RefreshCredit()
    {
        float beginningValue = float.Parse(creditText.text);
            
        int finalValue = DBManager.GetFunds("credits");
            
        LeanTween.value(gameObject, beginningValue, finalValue, 2f).setOnUpdate((float val) =>
        {
            creditText.text = ((int) val).ToString();

        }).setOnComplete(() =>
        {
            creditText.text = DBManager.GetFunds("credits").ToString();

        });
    }

    /// <summary>
    /// Flashes the credit icon white, then shakes its colour toward black over 1 second.
    /// </summary>
    public void useCredit()
    {
        creditImage.GetComponent<Image>().color = Color.white;
        LeanTween.color(creditImage, new Color(0, 0, 0), 1f).setEase(LeanTweenType.easeShake);
    }

    /// <summary>
    /// The icon scales from 1 to 3 over 1 second and fades during the last 0.5 seconds. The text
    /// reads +2 for backers, matching the amount Looped adds, and it rises 30 units while fading.
    /// </summary>
    private void RefreshCreditAnim()
    {
        creditUp.localScale = Vector3.one;
        creditUp.GetComponent<Image>().color = Color.white;
        LeanTween.scale(creditUp, new Vector3(3,3,3), 1f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.alpha(creditUp, 0, 0.5f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f);
        AudioController.Play("1up");

        if (BackerActivated)
        {
            creditBackerUp.GetComponent<Text>().text = "+2";
        }
        else
        {
            creditBackerUp.GetComponent<Text>().text = "+1";
        }
        creditBackerUp.GetComponent<Text>().color = Color.white;
        creditBackerUp.anchoredPosition = creditBackerUpPos;
        LeanTween.move(creditBackerUp, creditBackerUpPos + new Vector2(0, 30), 1f);
        LeanTween.textColor(creditBackerUp, new Color(1,1,1,0), 1f);
    }
    
    public void StartGame()
    {
        // Any active play session is cancelled first, so each round begins a fresh one.
        if (PlaySession.isActive)
        {
            PlaySession.Cancel();
        }
        PlaySession.Begin();
        
        _gamePlaying = true;

        if (BackerActivated) AdManager.Instance.GamesPlayed += 1;
        ShowAds = true;
        BackerTurnLeft = 2;

        loops = 0;
        _index = 0;
        _tempTime = 1f;

        continues = 1;
        
        // Reset only here and not in Continue; Looped adds to it only while continues is 1.
        _cleanRun = 0;

        player.transform.position = new Vector3(player.transform.position.x,player.transform.position.y,0);
        dropper.InitiateBlocks();
        player.Ready = false;
        player.IsDead = false;
        player.PlayerGo();

        gameover = false;

        Glow.GetComponent<Renderer>().sharedMaterial.SetColor("_color", GlowColors[_index]);
        light_1.SetColor("_color", GlowColors[_index]);
        electric.SetColor("_color", GlowColors[_index]);
        Directional.color = GlowColors[_index];
        player.hitPatCol = GlowColors[_index];
        glowCol = GlowColors[_index];
        
        _looperGate.restart();

        bestrun = 0;
        _currentrun = 0;
        jumps = 0;

        creditText.text = DBManager.GetFunds("credits").ToString();
        
        // ArmsOn comes from the ShowHands preference read in Start.
        if (ArmsOn)
        {
            player.ArmsBack();
        }
        else
        {
            player.ArmsOff();
        }
        
    }
    
    /// <summary>
    /// Raises continues, which marks the round unclean and raises the next cost. It then counts the
    /// displayed credits to the stored funds over 0.7 seconds through OnChange; int.Parse needs
    /// numeric text. The round resumes only when ContinueCountDown reaches ContinueGo.
    /// </summary>
    public void Continue()
    {
        continues++;
        
        player.transform.position = new Vector3(player.transform.position.x,player.transform.position.y,0);
        player.PlayerGo();
        
        var beginningValue = int.Parse(creditText.text);
            
        var finalValue = DBManager.GetFunds("credits");
            
        LeanTween.value(gameObject, OnChange, beginningValue, finalValue, 0.7f).setOnComplete(() =>
        {
            creditText.text = DBManager.GetFunds("credits").ToString();
        });

        _currentrun = 0;
        useCredit();
        ContinueCountDown();
    }

    private void OnChange(float balance)
    {
        creditText.text = ((int)balance).ToString();
    }

    /// <summary>
    /// Reapplies the colour at the current _index rather than resetting it, and restores the speed
    /// saved before death.
    /// </summary>
    private void ContinueGo()
    {
        _gamePlaying = true;
        
        player.Ready = false;
        player.IsDead = false;

        gameover = false;

        Glow.GetComponent<Renderer>().sharedMaterial.SetColor("_color", GlowColors[_index]);
        light_1.SetColor("_color", GlowColors[_index]);
        electric.SetColor("_color", GlowColors[_index]);
        Directional.color = GlowColors[_index];
        player.hitPatCol = GlowColors[_index];
        glowCol = GlowColors[_index];
        
        Time.timeScale = _tempTime;
    }

    public void Looped()
    {
        // On the first loop of a round, it switches to the in-game music and hides the Best
        // display.
        if (!AudioController.IsPlaying("FutureWorld_PressOn_Loop"))
        {
            AudioController.PlayMusic("FutureWorld_PressOn_Loop");
            Best.gameObject.SetActive(false);
        }

        //New Dropper (instead of animation)
        player.transform.position = new Vector3(player.transform.position.x,player.transform.position.y,0);
        // Drop receives the count before this loop is added.
        dropper.Drop(loops);

        loops++;

        _currentrun++;
        // For example, a scale of 1.0 with Timing 0.018 becomes 1.018, and that value is saved for
        // continues and resumes.
        Time.timeScale = Time.timeScale + _remoteTimeScale;
        _tempTime = Time.timeScale;

        // Adds 2 credits per loop for backers and 1 otherwise.
        DBManager.IncreaseFunds("credits", BackerActivated ? 2 : 1);

        creditText.text = DBManager.GetFunds("credits").ToString();
        RefreshCreditAnim();
        TutorialManager.loops = loops;

        if (continues == 1)
        {
            _cleanRun = _cleanRun + 1;
        }

        ScoreManager.Instance.IncrementAchievement("firstloop");
        ScoreManager.Instance.IncrementAchievement("100loops");
        ScoreManager.Instance.IncrementAchievement("1000loops");
        ScoreManager.Instance.IncrementAchievement("10000loops");

        // Every fifth loop advances the colour. With four colours, loops 5, 10 and 15 use indices
        // 1, 2 and 3, and loop 20 wraps to 0. The achievement id is built from the count, for
        // example loop25, with a clean variant when no continue was used.
        if (loops % 5 == 0)
        {
            _index++;
            if (_index >= GlowColors.Length)
            {
                _index = 0;
            }
            
            ScoreManager.Instance.IncrementAchievement($"loop{loops}");
            if (continues == 1) ScoreManager.Instance.IncrementAchievement($"loop{loops}clean");

            Glow.GetComponent<Renderer>().sharedMaterial.SetColor("_color", GlowColors[_index]);
            Directional.color = GlowColors[_index];
            light_1.SetColor("_color", GlowColors[_index]);
            electric.SetColor("_color", GlowColors[_index]);
            player.hitPatCol = GlowColors[_index];
            glowCol = GlowColors[_index];
            
            AudioController.Play("colour");

        }

        // Only at exactly loop 50: the particle sets swap, and Player50 runs only if the earlier
        // best was below 50.
        if (loops == 50)
        {
            particles.SetActive(false);
            particles50.SetActive(true);
        }

        if (loops == 50 && bestLoops < 50)
        {
            player.Player50();
        }
    }

    public void KillPlayer()
    {
        // tutClear runs on every call, even when the round is already over.
        TutorialManager.tutClear();
        if (!gameover)
        {
            _gamePlaying = false;
            gameover = true;
            // The scale returns to 1 so death and menus run at normal speed; _tempTime keeps the
            // round's speed.
            Time.timeScale = 1f;
            player.IsDead = true;
            player.Dead();

            if (bestrun < _currentrun)
            {
                    bestrun = _currentrun;
            }

            // A CleanScore round ends here; other modes offer a continue.
            if (GameMode == GameMode.CleanScore)
            {
                getHighScore();
            }
            else ShowContinue();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        GamePaused(pauseStatus);
    }

    /// <summary>
    /// Focus changes are ignored; only pause events are handled.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
    }

    /// <summary>
    /// Acts only during a live round. Pausing freezes time. On resume, any running countdown is
    /// cancelled, the player is stopped, the speed is restored and a fresh 3-step countdown starts,
    /// ending in ContinueGo.
    /// </summary>
    void GamePaused(bool paused)
    {
        if (_gamePlaying)
        {
            if (paused)
            {
                Time.timeScale = 0f;
            }
            else
            {
                LeanTween.cancel(continueRing.gameObject);
                continueObj.SetActive(false);
                player.Ready = true;
                player.StopRunning();
                _conCount = 3;

                Time.timeScale = _tempTime;
                ContinueCountDown();

            }
        }
    }

    /// <summary>
    /// The method calls itself through the tween's completion callback, and each tick fades the
    /// ring over 1 second. From 3 it shows 3, 2 and 1, and the fourth call resumes play.
    /// </summary>
    private void ContinueCountDown()
    {
        continueRing.color = Color.white;
    
        if (_conCount < 1)
        {
            continueObj.SetActive(false);
            _conCount = 3;
            ContinueGo();
            AudioController.PlayMusic("FutureWorld_PressOn_Loop");
    
        }
        else
        {
            AudioController.Play("clock");
            continueObj.SetActive(true);
            continueCount.text = _conCount.ToString();
            LeanTween.alpha(continueRing.rectTransform, 0f, 1f).setOnComplete(ContinueCountDown);
            _conCount--;
        }
    }

    /// <summary>
    /// The multiplier is continues, minus 1 when ShowAds is false, minus 2 minus BackerTurnLeft for
    /// backers, and it is then multiplied by 5. For example, continues 1 with ads on costs 5, and
    /// after one continue it costs 10.
    /// </summary>
    public void ShowContinue()
    { 
        
        int clean = continues;
        if (!ShowAds) clean -= 1;
        if (BackerActivated) clean -= 2 - BackerTurnLeft;
        
        int cost = clean * 5;
        
        UIManager.ShowContinue(cost, ShowAds);
    }

    /// <summary>
    /// The stored high score is read before any update, so the TotalScore score parameter holds the
    /// previous best.
    /// </summary>
    public void getHighScore()
    {
        UIManager.GameOver(true);
        
        int storedHighscore = PlayerPrefs.GetInt("Highscore");
        
        // The clean best is updated only when no continue was used.
        if (continues == 1 && loops > _bestCleanScore)
        {
            _bestCleanScore = loops;
            PlayerPrefs.SetInt("BestCleanScorePref", _bestCleanScore);
        }
        
        // The leaderboard receives the larger of this round and the stored high score.
        if (loops > storedHighscore)
        {
            PlayerPrefs.SetInt("Highscore", loops);
            PlayerPrefs.Save();

            ScoreManager.Instance.ReportScore("Loops", loops);
        }
        else
        {
            ScoreManager.Instance.ReportScore("Loops", storedHighscore);
        }

        // For 10 loops, velocity is 10 × (1.4 + 1) = 24.
        var parameters = new Dictionary<string, double> {
            {"loops", loops},
            {"jumps", jumps},
            {"velocity", 10f * (loops * 0.14f + 1f)},
            {"score", GameMode == GameMode.TotalScore ? storedHighscore : loops},
        };
        // For a clean CleanScore round this holds the current loops; otherwise it holds the saved
        // clean best.
        if (continues == 1 && GameMode == GameMode.CleanScore) parameters.Add("clean_score", loops);
        else parameters.Add("clean_score", _bestCleanScore);
        
        PlaySession.SendEvent(parameters);
        
        PlaySession.End();
        
        ScoreManager.Instance.ReportScore("Streak", bestrun);
        ScoreManager.Instance.ReportScore("CleanLoops", _cleanRun);

        // Reloads the best score so SetBest and the loop-50 check see the new value; GameMode is
        // then cleared.
        bestLoops = PlayerPrefs.GetInt("Highscore");

        GameMode = GameMode.None;
    }

    /// <summary>
    /// Logs which menu opened the leaderboard, defaulting to main, then shows it.
    /// </summary>
    public static void ShowLeader(string fromMenu = "main")
    {
        GameAnalytics.Instance.LogEvent("viewLeaderboard","menu", fromMenu);
        ScoreManager.Instance.ShowLeaderboardsUi();
    }

    /// <summary>
    /// Logs the calling menu, defaulting to main, then shows the achievements UI.
    /// </summary>
    public static void ShowAchieve(string fromMenu = "main")
    {
        GameAnalytics.Instance.LogEvent("viewAchievements","menu", fromMenu);
        ScoreManager.Instance.ShowAchievementsUi();
    }
}
