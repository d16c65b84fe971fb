/*
 * Shows the best loop count by placing it into the localized "Best" format string.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class BestManager : MonoBehaviour
{
    public Text bestText;

    public void SetBest(int bestLoops)
    {
        bestText.text = string.Format(ScriptLocalization.Get("Best"), bestLoops);
    }
}
