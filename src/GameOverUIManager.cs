/*
 * Drives the game-over screen, which exists as a portrait copy (Vertical) and a landscape copy
 * (Horizontal); text and color updates write indices 0 and 1 of the per-layout arrays alike.
 * GameOver pulls the run's loops, best and glow color from GameManager, fills scores and the
 * 50-loop congratulation, then optionally plays a staggered reveal of the active layout. Start
 * fills stats and restores audio settings from PlayerPrefs, and Update rechecks screen orientation
 * each frame to swap layouts. Button handlers hand control to uiManager or other screens, several
 * of them destroying this object.
 */
using I2.Loc;
using SIS;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using System.Collections;
using System.Collections.Generic;

public class GameOverUIManager : BaseMenuManager
{
    public GameObject CongratsMessage;
    public GameObject CongratsDarken;
    public Text[] Loops;
    public Text[] Best;
    public Text[] ContinuesStat;
    public Text[] LoopStreakStat;
    public Text[] JumpsStat;
    public Text[] VelocityStat;
    public GameObject[] Bestobj;
    public Image[] background;
    public RectTransform[] ReplayHolder;
    public GameObject[] ReplayButton;
    public RectTransform[] PortraitOverlay;
    public GameObject Vertical;
    public GameObject Horizontal;
    public GameObject ActiveUI;
    public RectTransform audioWindowObj;
    public GameObject darken;
    public Image[] AudioOn;
    public Image[] AudioOff;
    public Text fxText;
    public Text musicText;
    public Text[] statResults;
    public RectTransform[] ButtonHolder;
    public GameObject[] stats;
    /// <summary>
    /// Index 0 pulses in the portrait layout and index 1 in landscape; only the active one
    /// animates.
    /// </summary>
    public RectTransform[] RatePulse;

    private int _creditAmount;

    /// <summary>
    /// Copied from GameManager in GameOver; _currentLoops also feeds the velocity stat in Start.
    /// </summary>
    private int _bestLoops;
    private int _currentLoops;

    /// <summary>
    /// Layout last applied; _firstTime makes the first UpdateUI call apply one regardless of this
    /// value.
    /// </summary>
    private bool _portrait;
    private bool _firstTime;
    /// <summary>
    /// Set when a run reaches 50 loops; picks the finished variant of the share text.
    /// </summary>
    [SerializeField]
    private bool _50Beat;

    private void SetArrayState(RectTransform[] transform, bool active)
    {
        foreach (var item in transform)
        {
            item.gameObject.SetActive(active);
        }
    }

    private void SetArrayState(GameObject[] obj, bool active)
    {
        foreach (var item in obj)
        {
            item.SetActive(active);
        }
    }

    private void SetArrayState(Image[] images, bool active)
    {
        foreach (var image in images)
        {
            image.gameObject.SetActive(active);
        }
    }

    private void SetSpriteForImages(Image[] images, Sprite sprite)
    {
        foreach (var image in images)
        {
            image.sprite = sprite;
        }
    }

    private void Awake()
    {
        // Without this the first UpdateUI in landscape would return early, because _portrait
        // starts false and no layout would ever be applied.
        _firstTime = true;
    }
    
    public void Options_OnClick()
    {
        // Destroy is deferred to the end of the frame, so the ShowOptions call below still runs.
        Destroy(this.gameObject);

        uiManager.Instance.ShowOptions(false);

    }

    void Start()
    {
        stats[0].SetActive(true);
        stats[1].SetActive(true);

        SetArrayText(ContinuesStat, GameManager.Instance.continues);
        SetArrayText(LoopStreakStat, GameManager.Instance.bestrun);
        SetArrayText(JumpsStat, GameManager.Instance.jumps);
        // _currentLoops is set only by GameOver, so this reads 10 mph unless GameOver ran first;
        // with 20 loops it is 10 * (20 * 0.14 + 1), about 38 mph.
        SetArrayText(VelocityStat, string.Format("{0} mph", 10 * (_currentLoops * 0.14f + 1)));
        AudioController.Play("load");

        // Once the player holds more than 4 credits the tutorial stage is raised to 3 and saved; a
        // higher stage is left alone.
        if (DBManager.GetFunds("credits") > 4 && PlayerPrefs.GetInt("Tutorial") < 3)
        {
            PlayerPrefs.SetInt("Tutorial", 3);
            PlayerPrefs.Save();
        }

        // Missing keys default to 1 (on); off sets a category to 0.01 volume rather than silence,
        // and the 3D category follows sfx.
        bool musicOn = PlayerPrefs.GetInt("music", 1) == 1;
        bool fxOn = PlayerPrefs.GetInt("sfx", 1) == 1;

        AudioController.SetCategoryVolume("music", musicOn ? 1f : .01f);
        AudioController.SetCategoryVolume("sfx", fxOn ? 1f : .01f);
        AudioController.SetCategoryVolume("3D", fxOn ? 1f : .01f);

        audioButtonControl();

        darken.SetActive(false);
        audioWindowObj.gameObject.SetActive(false);

        // When BackerActivated is set, the bottom edge of both button holders is lifted by 100
        // units; otherwise it is reset to zero.
        if (GameManager.Instance.BackerActivated)
        {
            ButtonHolder[0].offsetMin = new Vector2(0, 100);
            ButtonHolder[1].offsetMin = new Vector2(0, 100);
        }

        else
        {
            ButtonHolder[0].offsetMin = Vector2.zero;
            ButtonHolder[1].offsetMin = Vector2.zero;
        }

        UpdateUI();
    }

    /// <summary>
    /// Switches to the vertical layout and moves the rate-button pulse onto it: the landscape tween
    /// is cancelled, the portrait button is reset, then it repeatedly scales to 1.5 and fades to
    /// transparent over 0.7 s, restarting from full size each loop.
    /// </summary>
    private void UpdatePortraitUI()
    {
        _portrait = true;
        _firstTime = false;
        ActiveUI = Vertical;
        Vertical.SetActive(true);
        Horizontal.SetActive(false);

        LeanTween.cancel(RatePulse[1].gameObject);
        RatePulse[0].transform.localScale = Vector3.one;
        RatePulse[0].GetComponent<Image>().color = Color.white;
        LeanTween.scale(RatePulse[0], new Vector3(1.5f, 1.5f, 1.5f), 0.7f).setOnComplete(() =>
        {
            RatePulse[0].transform.localScale = Vector3.one;

        }).setLoopClamp();
        LeanTween.color(RatePulse[0], new Color(1f, 1f, 1f, 0f), 0.7f).setOnComplete(() =>
        {
            RatePulse[0].GetComponent<Image>().color = Color.white;
        }).setLoopClamp();
    }

    /// <summary>
    /// Mirror of UpdatePortraitUI for the horizontal layout and RatePulse[1].
    /// </summary>
    private void UpdateLandscapeUI()
    {
        _portrait = false;
        _firstTime = false;
        ActiveUI = Horizontal;
        Vertical.SetActive(false);
        Horizontal.SetActive(true);

        LeanTween.cancel(RatePulse[0].gameObject);
        RatePulse[1].transform.localScale = Vector3.one;
        RatePulse[1].GetComponent<Image>().color = Color.white;
        LeanTween.scale(RatePulse[1], new Vector3(1.5f, 1.5f, 1.5f), 0.7f).setOnComplete(() =>
        {
            RatePulse[1].transform.localScale = Vector3.one;

        }).setLoopClamp();
        LeanTween.color(RatePulse[1], new Color(1f, 1f, 1f, 0f), 0.7f).setOnComplete(() =>
        {
            RatePulse[1].GetComponent<Image>().color = Color.white;
        }).setLoopClamp();
    }

    void Update()
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        // A layout is applied only on the first call or when orientation flips away from the
        // current one, so most per-frame calls from Update do nothing; orientation values other
        // than these four keep the current layout.
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            if (_firstTime)
            {
                UpdatePortraitUI();
            }
            else
            {
                // Reapplying here would restart the pulse tweens every frame.
                if (_portrait)
                {
                    return;
                }

                UpdatePortraitUI();

            }
        }
        else if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            if (_firstTime)
            {
                UpdateLandscapeUI();
            }
            else
            {
                if (!_portrait)
                {
                    return;
                }
                UpdateLandscapeUI();

            }
        }
    }

    /// <summary>
    /// withAnimation false skips the staggered reveal and leaves the layout fully visible.
    /// </summary>
    public void GameOver(bool withAnimation = true)
    {
        _bestLoops = GameManager.Instance.bestLoops;
        _currentLoops = GameManager.Instance.loops;
        Color col = GameManager.Instance.glowCol;

        // 50 or more loops plays the congrats clip from its start, tints the message with the
        // full-alpha glow color and adds 1 to the "looper" player data.
        if (_currentLoops >= 50)
        {
            AudioController.Play("wobble_alert");
            CongratsMessage.GetComponent<Image>().color = col;
            GetComponent<Animation>()["congrats"].speed = 1;
            GetComponent<Animation>()["congrats"].time = 0.0f;
            GetComponent<Animation>().Play("congrats");
            _50Beat = true;
            DBManager.IncreasePlayerData("looper", 1);
        }


        // Alpha drops only after the congrats tint, so only the backgrounds get the glow color at
        // 0.8 alpha.
        col.a = 0.8f;
        background[0].color = col;
        background[1].color = col;
        Loops[0].text = _currentLoops.ToString();
        Loops[1].text = _currentLoops.ToString();
        // Only a strictly higher score blinks both best labels (alpha ping-pong, 0.5 s each way, 6
        // loops); a tie or lower score fills the localized Best string's {0} with the stored best.
        if (_currentLoops > _bestLoops)
        {
            LeanTween.textAlpha(Bestobj[0].GetComponent<RectTransform>(), 0f, 0.5f).setLoopPingPong().setLoopCount(6);
            LeanTween.textAlpha(Bestobj[1].GetComponent<RectTransform>(), 0f, 0.5f).setLoopPingPong().setLoopCount(6);
            Best[0].text = ScriptLocalization.Get("Highscore");
            Best[1].text = ScriptLocalization.Get("Highscore");
            AudioController.Play("highscore");
        }
        else
        {
            Best[0].text = string.Format(ScriptLocalization.Get("Best"), _bestLoops);
            Best[1].text = string.Format(ScriptLocalization.Get("Best"), _bestLoops);
        }

        // Runs before intro so ActiveUI points at the layout matching the current orientation.
        UpdateUI();

        if (withAnimation)
        {
            intro();
        }


    }

    public void Rerun()
    {
        RerunForce();
    }

    public void RerunForce()
    {

        uiManager.Instance.StartGame();
        Destroy(this.gameObject);
        AudioController.Play("Vwoom");
        AudioController.Play("colour");

    }



    public void ContinueNow()
    {
        uiManager.Instance.Continue();

        Destroy(this.gameObject);

    }


    public void HomeGo()
    {
        AudioController.Play("affirm1");
        Home();
    }

    public void Home()
    {
        AudioController.Play("affirm1");
        uiManager.Instance.LaunchMainMenu(true);

        Destroy(this.gameObject);
    }

    public void Leader_OnClick()
    {
        AudioController.Play("affirm1");
        GameManager.ShowLeader("GameOver");
    }

    public void Share_OnClick()
    {
        CalriZo.GameAnalytics.Instance.LogEvent("shareButton", "menu", "gameOver");

        string text;
        if (_50Beat)
        {
            // {0} receives the loop count and {1} the rate address.
            text = string.Format(ScriptLocalization.Get("ShareText_Finished"), _currentLoops, "https://app.example/rate");
        }
        else
        {
            text = string.Format(ScriptLocalization.Get("ShareText"), _currentLoops, "https://app.example/rate");
        }

        string filename = "screenshot.png";
        string path = Application.persistentDataPath + "/" + filename;
        // Removing a leftover file makes the poll in delayedShare wait for this capture instead of
        // finding the old image.
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path);
        }
        // The capture is written at the end of the frame, so sharing waits in a coroutine until
        // the file exists.
        ScreenCapture.CaptureScreenshot(filename);

        StartCoroutine(delayedShare(path, text));
    }

    IEnumerator delayedShare(string screenShotPath, string text)
    {
        while (!System.IO.File.Exists(screenShotPath))
        {
            yield return new WaitForSeconds(0.05f);
        }
        ShareSheet shareSheet = new ShareSheet
        {
            Text = text
        };

        shareSheet.AttachImageAtPath(screenShotPath);

        NPBinding.Sharing.ShowView(shareSheet, null);
    }

    private void intro()
    {
        // The result includes ActiveUI's own transform and skips already inactive objects;
        // everything not tagged Ignore is hidden and queued for reveal.
        var children = ActiveUI.transform.GetComponentsInChildren<Transform>();
        List<Transform> childrenList = new List<Transform>();
        foreach (var child in children)
        {
            if (child.gameObject.tag != "Ignore")
            {
                child.gameObject.SetActive(false);
                childrenList.Add(child);
            }
        }

        StartCoroutine(ShowInterface(childrenList));
    }

    private IEnumerator ShowInterface(List<Transform> children)
    {
        // Each pass reveals one random still-hidden entry and then waits 0.01 to 0.03 s; with 10
        // entries the layout fills in roughly 0.1 to 0.3 s.
        for (int i = 0; i < children.Count; i++)
        {
            // Ends early if every entry is already active, which also keeps the pick loop below
            // from spinning with nothing left to choose.
            if (children.TrueForAll(child => child.gameObject.activeSelf))
            {
                yield break;
            }
            int random;
            do
            {
                random = UnityEngine.Random.Range(0, children.Count);

            } while (children[random].gameObject.activeSelf);

            children[random].gameObject.SetActive(true);

            yield return new WaitForSeconds(UnityEngine.Random.Range(.01f, .03f));

        }
    }

    /// <summary>
    /// source 0 flips music and source 1 flips sfx together with 3D; any other value only refreshes
    /// the labels and saves.
    /// </summary>
    public void ToggleAudio(int source)
    {
        bool musicOn = PlayerPrefs.GetInt("music", 1) == 1;
        bool fxOn = PlayerPrefs.GetInt("sfx", 1) == 1;

        if (source == 0)
        {
            musicOn = !musicOn;
            AudioController.SetCategoryVolume("music", musicOn ? 1f : .01f);
            PlayerPrefs.SetInt("music", (musicOn ? 1 : 0));
        }

        if (source == 1)
        {
            fxOn = !fxOn;
            AudioController.SetCategoryVolume("sfx", fxOn ? 1f : .01f);
            AudioController.SetCategoryVolume("3D", fxOn ? 1f : .01f);
            PlayerPrefs.SetInt("sfx", (fxOn ? 1 : 0));
        }
        audioButtonControl();

        PlayerPrefs.Save();

    }

    private void audioButtonControl()
    {
        bool musicOn = PlayerPrefs.GetInt("music", 1) == 1;
        bool fxOn = PlayerPrefs.GetInt("sfx", 1) == 1;

        if (musicOn)
        {
            musicText.text = ScriptLocalization.Get("On").ToUpper();
        }
        else
        {
            musicText.text = ScriptLocalization.Get("Off").ToUpper();
        }

        if (fxOn)
        {
            fxText.text = ScriptLocalization.Get("On").ToUpper();
        }
        else
        {
            fxText.text = ScriptLocalization.Get("Off").ToUpper();
        }

        // The on icons stay while either category is on; the off icons appear only when both are
        // off.
        if (musicOn || fxOn)
        {
            SetArrayState(AudioOn, true);
            SetArrayState(AudioOff, false);
        }
        else
        {
            SetArrayState(AudioOn, false);
            SetArrayState(AudioOff, true);
        }
    }

    public void AudioWindow()
    {
        AudioController.Play("wobble_alert");

        Color col = GameManager.Instance.glowCol;
        audioWindowObj.GetComponent<Image>().color = col;

        GetComponent<Animation>()["audiocontrol"].speed = 1;
        GetComponent<Animation>()["audiocontrol"].time = 0.0f;
        GetComponent<Animation>().Play("audiocontrol");

    }

    public void CloseAudio()
    {
        AudioController.Play("wobble_alert");
        // Plays the audiocontrol clip backwards by setting speed -1 and starting at the clip's
        // length.
        GetComponent<Animation>()["audiocontrol"].speed = -1;
        GetComponent<Animation>()["audiocontrol"].time = GetComponent<Animation>()["audiocontrol"].length;
        GetComponent<Animation>().Play("audiocontrol");
    }

    public void CloseCongrats()
    {
        AudioController.Play("wobble_alert");
        // Reverses the congrats clip the same way CloseAudio reverses audiocontrol.
        GetComponent<Animation>()["congrats"].speed = -1;
        GetComponent<Animation>()["congrats"].time = GetComponent<Animation>()["congrats"].length;
        GetComponent<Animation>().Play("congrats");
    }

    public void HideAudio()
    {
        // Flips rather than sets, so the window and darken overlay stay in step only while they
        // share a state; Start hides both.
        audioWindowObj.gameObject.SetActive(!audioWindowObj.gameObject.activeSelf);
        darken.SetActive(!darken.activeSelf);
    }

    public void TottleCongrats()
    {
        // Toggles the message and its overlay together, like HideAudio.
        CongratsMessage.gameObject.SetActive(!CongratsMessage.gameObject.activeSelf);
        CongratsDarken.SetActive(!CongratsDarken.activeSelf);
    }

    private void SetArrayText(Text[] text, int val)
    {
        for (int i = 0; i < text.Length; i++)
        {
            text[i].text = val.ToString();
        }
    }

    private void SetArrayText(Text[] text, string val)
    {
        for (int i = 0; i < text.Length; i++)
        {
            text[i].text = val;
        }
    }
    public void OpenShop_OnClick()
    {
        CalriZo.GameAnalytics.Instance.LogEvent("openShop", "menu", "gameOver");

        ShopUIManager.OpenShop(null);
    }

    public void Rate_OnClick()
    {
        Application.OpenURL("https://app.example/rate");
    }
}
