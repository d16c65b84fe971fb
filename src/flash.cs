using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.Analytics;
using CalriZo;
using Thinksquirrel.Utilities;

public class flash : MonoBehaviour {
	public RectTransform Flash;
	public float speed =0.5f;
	
	// Use this for initialization
	void Start () {
		// Fades to transparent white and back endlessly, each half taking speed seconds.
		LeanTween.color(Flash, new Color(1f, 1f, 1f, 0f),speed).setLoopPingPong();

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
