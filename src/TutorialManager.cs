/*
 * Shows up to two one-time tutorial messages, on loop 1 and loop 2, slowing time to 0.6 while each
 * is up. tutGo hides the message, restores time and saves progress to the "Tutorial" preference so
 * finished steps don't return.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    private float tempTime;
    public Text tutorialMessaage;
    public Image Background;
    /// <summary>
    /// Values 0 and 1 are pending steps; 2 or more shows nothing.
    /// </summary>
    private int tutorialInt; //set to 0 to repeat the tuts

    public int loops;

    void Start()
    {
        Background.gameObject.SetActive(false);
        tutorialMessaage.gameObject.SetActive(false);
        tutorialInt = PlayerPrefs.GetInt("Tutorial", 0);
    }

    public void tutorial()
    {
        // Every call saves the current time scale, including calls that show nothing.
        tempTime = Time.timeScale;
        switch (tutorialInt)
        {
            case 0:
                if (loops == 1)
                {
                    tutorialMessaage.text = I2.Loc.ScriptLocalization.Get("TapToJump").ToUpper();
                    Background.gameObject.SetActive(true);
                    tutorialMessaage.gameObject.SetActive(true);
                    Time.timeScale = .6f;
                    // Advancing at once keeps repeated triggers in the same loop from showing the
                    // message again.
                    tutorialInt++;
                }
                break;
            case 1:
                if (loops == 2)
                {
                    tutorialMessaage.text = I2.Loc.ScriptLocalization.Get("DontTouch").ToUpper();
                    Background.gameObject.SetActive(true);
                    tutorialMessaage.gameObject.SetActive(true);
                    Time.timeScale = .6f;
                    tutorialInt++;
                }
                break;
            default:
                tutorialMessaage.text = string.Empty;
                break;
        }
    }

    public void tutGo()
    {
        Background.gameObject.SetActive(false);
        tutorialMessaage.gameObject.SetActive(false);
        // A saved scale of 0 is not restored, so the game is never left frozen by restoring a
        // paused scale.
        if (tempTime > 0)
        {
            Time.timeScale = tempTime;
        }
        // Only tutGo persists progress; tutClear restores time without saving, so a cleared step
        // comes back next session.
        PlayerPrefs.SetInt("Tutorial", tutorialInt);
        PlayerPrefs.Save();
    }
    
    public void tutClear()
    {
        Background.gameObject.SetActive(false);
        tutorialMessaage.gameObject.SetActive(false);
        if (tempTime > 0)
        {
            Time.timeScale = tempTime;
        }
    }
}
