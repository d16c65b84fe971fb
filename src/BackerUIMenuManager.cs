/*
 * Shows a modal backer panel over a blocker and reports how it closed through the callback passed
 * to OpenBacker: 0 for continue, 1 for close, 2 for the ad choice.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BackerUIMenuManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the static OpenBacker works only after this component has awoken.
    /// </summary>
    static BackerUIMenuManager _instance { get; set; }

    public GameObject Blocker;
    public GameObject BackerUI;
	public GameObject BackerThanks;
	public Image[] background;
	public GameObject AdHolder;

	private bool showing;

	private Action<int> _backerClosedEvent;

	void Awake () {
        _instance = this;
		BackerUI.SetActive (false);
		Blocker.SetActive (false);
	}

	public static void OpenBacker(bool fromContinue, Action<int> backerClosedEvent = null) {
		_instance.Blocker.SetActive (true);

		_instance._backerClosedEvent = backerClosedEvent;
		_instance.BackerUI.SetActive(true);

		// The ad holder appears only when opened from a continue and GameManager's ShowAds is
		// true.
		_instance.AdHolder.SetActive (fromContinue && GameManager.Instance.ShowAds);

		foreach (var item in _instance.background) {
			item.color = GameManager.Instance.glowCol;
		}
	}

	// =============== On Click Events ======================

	public void Backer_OnClick() {
		// Switches to the thanks panel without closing, so the callback fires only on a later
		// close.
		GameManager.Instance.SetBackerMode (true);
		GameManager.Instance.BackerTurnLeft--;

		BackerUI.SetActive (false);
		BackerThanks.SetActive (true);
	}

	public void Continue_OnClick() {
		CloseBacker (0);
	}

	public void ShowAd() {
		CloseBacker (2);
	}

    public void Close_OnClick()
    {
		CloseBacker (1);
	}

	void CloseBacker(int state) {
		BackerUI.SetActive (false);
		BackerThanks.SetActive (false);
		Blocker.SetActive (false);
		if (_backerClosedEvent != null)
			_backerClosedEvent(state);
	}
}
