/*
 * Counts loops through a gate trigger. intro hides the counter and fades an image in after 1.5 s
 * and out after 4 s, then calls restart a second later. restart reloads the loop and best counts
 * from GameManager and shows the counter. Each trigger entry increments the count, reports it
 * through Looped and relabels the text.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class looperGate : MonoBehaviour 
{
	public Text loops;
	public Text loopText;
	public RectTransform introImage;

	private int _loops;
	private int _bestLoops;

	// Use this for initialization
	void Start () 
	{
		
	}

	public void intro()
	{
		loops.gameObject.SetActive (false);
		loopText.gameObject.SetActive (false);
		introImage.gameObject.SetActive (true);

		// played limits the lazer sound to one play even if the completion callback runs more than
		// once.
		bool played = false;

		LeanTween.alpha (introImage, 1.0f, 0.6f).setDelay (1.5f).setOnCompleteOnStart(true)
			.setOnComplete(() => { if (!played) {played = true; AudioController.Play ("lazer"); } });
		LeanTween.alpha (introImage, 0.0f, 1).setDelay (4.0f).setOnComplete (() => StartCoroutine (IntroComplete ()));
	}

	IEnumerator IntroComplete()
	{
		yield return new WaitForSeconds (1);
		restart ();
	}

	public void restart()
	{
		loops.gameObject.SetActive (true);
		loopText.gameObject.SetActive (true);
		introImage.gameObject.SetActive (false);

		_loops = GameManager.Instance.loops;
		_bestLoops = GameManager.Instance.bestLoops;
		loopText.text = I2.Loc.ScriptLocalization.Get("Loops").ToUpper();
		loops.color = GameManager.Instance.glowCol;
		loopText.color = GameManager.Instance.glowCol;
		loops.text = _loops.ToString ();


	}

	void OnTriggerEnter(Collider other)
	{
		_loops++;
		GameManager.Instance.Looped ();
		loops.color = GameManager.Instance.glowCol;
		loopText.color = GameManager.Instance.glowCol;
		loops.text = _loops.ToString ();

		string text = I2.Loc.ScriptLocalization.Get (_loops == 1 ? "Loop" : "Loops").ToUpper ();
		
		// _bestLoops is read only at restart. So the best tag appears when the count equals it,
		// and the highscore sound plays on the loop that first passes a best above 2: a best of 3
		// plays it at loop 4.
		if (_loops == _bestLoops) {
			text += " - " + I2.Loc.ScriptLocalization.Get ("YourBest").ToUpper ();
		}
		loopText.text = text;
		if (_loops == _bestLoops + 1 && _bestLoops > 2) {
			AudioController.Play ("highscore");
		}
	}
}
