/*
 * Leaderboard panel tinted from GameManager's glow color: the header is opaque and the background
 * is drawn at 0.6 alpha.
 */
using UnityEngine;

public class LeaderUIManager : MonoBehaviour
{
    public uiManager UIManager;
	public UnityEngine.UI.Image background;
	public UnityEngine.UI.Image header;
	
	private bool showing;

	void Start ()
	{
		Color col = GameManager.Instance.glowCol;
		header.color = col;
		col.a = 0.6f;
		background.color = col;
	}

	public void close()
	{
		// Plays the leaderboard clip backwards from its end.
		GetComponent<Animation> ()["leaderboard"].speed = -1;
		GetComponent<Animation> ()["leaderboard"].time = GetComponent<Animation> ()["leaderboard"].length;
		GetComponent<Animation> ().Play ("leaderboard");
	}

	public void Home()
	{
        // The first call only sets the flag; the second call destroys the panel.
        if (showing)
        {
            Destroy(this.gameObject);
        }
        else
        {
            showing = true;
        }
	}

}
