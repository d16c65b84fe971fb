/*
 * Loads saved preferences into the option toggles and writes each change back to PlayerPrefs. Each
 * change takes effect at once on the arms, the camera shake, the audio volumes or backer mode.
 * _init is true while Start sets the toggles, so the change handlers fired by those assignments
 * return early instead of replaying sounds and effects. Closing saves the preferences, returns to
 * the menu or the game-over screen according to fromMenu, and destroys the panel. The remaining
 * handlers open external links.
 */
using UnityEngine;
using UnityEngine.UI;


public class OptionsManager : MonoBehaviour {
    public Image Background;
    public Toggle HandsToggle;
    public Toggle ShakeToggle;
    public Toggle MusicToggle;
    public Toggle SFXToggle;
    public Toggle Backertoggle;
    public bool fromMenu = false;
    public Text VersionText;

    /// <summary>
    /// True only during Start; each OnChange handler checks it first.
    /// </summary>
    private bool _init = false;
    void Start()
    {
        _init = true;
        VersionText.text = "Ver: " + CurrentBundleVersion.Version;
        Background.color = GameManager.Instance.glowCol;
        // Hands, shake, music and sfx default to on (1) when never saved; the backer preference
        // defaults to off (0).
        bool ShowHands = PlayerPrefs.GetInt("ShowHands", 1) == 1;
        bool Shake = PlayerPrefs.GetInt("Shake", 1) == 1;
        bool Music = PlayerPrefs.GetInt("music", 1) == 1;
        bool SFX = PlayerPrefs.GetInt("sfx", 1) == 1;
        bool Backer = PlayerPrefs.GetInt("BackerPref", 0) == 1;

        HandsToggle.isOn = ShowHands;
        ShakeToggle.isOn = Shake;
        MusicToggle.isOn = Music;
        SFXToggle.isOn = SFX;
        Backertoggle.isOn = Backer;
        _init = false;
    }

    public void Close_OnClick()
    {
        // Flushes the SetInt calls made by the change handlers.
        PlayerPrefs.Save();
        if (fromMenu) uiManager.Instance.LaunchMainMenu(true);
        else uiManager.Instance.GameOver(false);

        GameObject.Destroy(this.gameObject);

    }

    public void ShowHands_OnChange(bool value)
    {
        if (_init) return;

        AudioController.Play("affirm1");
        PlayerPrefs.SetInt("ShowHands", value ? 1 : 0);
        GameManager.Instance.ArmsOn = value;
        // Turning arms on reactivates them and plays the idle animation with an argument of 1.5;
        // turning them off moves them off screen.
        if (value)
        {
            GameManager.Instance.player.Arms.SetActive(true);
            GameManager.Instance.player.PlayerArmsIdle(1.5f);
        }
        else GameManager.Instance.player.PlayerArmsOffScreen();
    }

    public void Shake_OnChange(bool value)
    {
        if (_init) return;

        AudioController.Play("affirm1");
        PlayerPrefs.SetInt("Shake", value ? 1 : 0);
        if (value) Thinksquirrel.Utilities.CameraShake.ShakeAll();


    }

    public void Music_OnChange(bool value)
    {
        if (_init) return;

        // Off sets the volume to 0.01, so music is near-silent rather than muted, while the saved
        // flag is still 0 or 1.
        AudioController.SetCategoryVolume("music", value ? 1 : 0.01f);
        PlayerPrefs.SetInt("music", value ? 1 : 0);
        AudioController.Play("affirm1");
    }

    public void Backer_OnChange(bool value)
    {
        if (_init) return;

        PlayerPrefs.SetInt("BackerPref", value?1:0);
        GameManager.Instance.SetBackerMode(value);
        AudioController.Play("affirm1");
    }

    public void SFX_OnChange (bool value)
    {
        if (_init) return;
        
        AudioController.SetCategoryVolume("sfx", value ? 1 : 0.01f);
        // The 3D category follows the sfx setting.
        AudioController.SetCategoryVolume("3D", value ? 1 : 0.01f);
        PlayerPrefs.SetInt("sfx", value ? 1 : 0);
        AudioController.Play("affirm1");
    }

    public void SelriniaTwitter_OnClick()
    {
        URLUtil.OpenTwitter();
    }

    public void SelriniaFacebook_OnClick()
    {
        URLUtil.OpenFacebook();
    }

    public void SelriniaInstagram_OnClick()
    {
        URLUtil.OpenInstagram();
    }

    public void SelriniaYoutube_OnClick()
    {
        URLUtil.OpenYoutube();
    }

    public void CalriZo_OnClick()
    {
        Application.OpenURL("https://play.google.com/store/apps/dev?id=DEVELOPER_ID");
    }

    void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    public void Rate_OnClick()
    {
        Application.OpenURL("https://tinyurl.com/RATE_LINK_ID");
    }

    public void ContactUs_OnClick()
    {
        Application.OpenURL("http://www.gamestudio.example/support");
    }
}
