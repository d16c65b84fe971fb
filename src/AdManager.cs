/*
 * Drives Heyzap ads as one singleton: a bottom banner, interstitials gated by a games-played
 * counter, and rewarded videos. Start registers a listener that routes video results through
 * VideoReward to the callback stored by RequestAndShowVideoAd. Update rebuilds the banner whenever
 * the orientation changes between portrait and landscape.
 */
using UnityEngine;
using System.Collections;
using System;
using Heyzap;

public class AdManager : SingletonMonoBehaviour<AdManager>
{		
	public bool RewardAvailable {
		get {
			return HZIncentivizedAd.IsAvailable ();
		}
	}

	/// <summary>
	/// Compared with GamesNeeded before an interstitial; within this class it is only ever reset to
	/// 0.
	/// </summary>
	public int GamesPlayed;
	public int GamesNeeded;

	private bool _portrait;
	private bool _firstTime;

	private Action<bool> _videoCallback;
	private Coroutine _videoLoop;

	void Start ()
	{
		_firstTime = true;
		HeyzapAds.Start ("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
		
		// Only the complete and incomplete states reach VideoReward; other states are ignored.
		HZIncentivizedAd.AdDisplayListener listener = delegate(string adState, string adTag) {
			if (adState.Equals("incentivized_result_complete")) {
				VideoReward (true);
			}
			if (adState.Equals("incentivized_result_incomplete")) {
				VideoReward (false);
			}
		};
		HZIncentivizedAd.SetDisplayListener (listener);

		RequestVideo ();
	}

	void VideoReward (bool reward)
	{
		AudioController.UnpauseAll (0);
		RequestVideo ();
		// Audio resumes and the next video is fetched before the callback learns whether the video
		// finished.
		_videoCallback(reward);
	}

	public void RemoveAds ()
	{
		DestroyBanner ();
	}
	
	public void HideBanner ()
	{
		HideBannerView ();
	}
	
	public void ShowBanner ()
	{
		ShowBannerView ();
	}

	public void ShowInsterstitialAd ()
	{
		// Needs BackerActivated and enough games: with GamesNeeded 3, a GamesPlayed of 2 returns
		// here and 3 goes on.
		if (!GameManager.Instance.BackerActivated)
			return;
		
		if (GamesPlayed < GamesNeeded)
			return;
		
		ShowInterstitial ();
	}

	public void RequestAndShowVideoAd (Action<bool> callback, bool withReset = false)
	{
		AudioController.PauseAll (0);
		_videoCallback = callback;
		RequestVideo ();
		
		// Only one poll runs at a time, and the callback stored above replaces any earlier one, so
		// only the latest caller is answered.
		if (_videoLoop != null)
			StopCoroutine (_videoLoop);
		_videoLoop = StartCoroutine (ShowVideoLoop ());
		
		if (withReset)
			ResetInterstitials ();
	}

	void RequestVideo ()
	{
		HZIncentivizedAd.Fetch ();
	}

	IEnumerator ShowVideoLoop ()
	{
		// Polls every half second until a fetched video is ready, then shows it once.
		while(!HZIncentivizedAd.IsAvailable ()) {
			yield return new WaitForSeconds(0.5f);
		}
		
		HZIncentivizedAd.Show ();
		yield return null;
	}
	
	void ShowBannerView ()
	{
		if (!GameManager.Instance.BackerActivated)
			return;
		
		HZBannerShowOptions showOptions = new HZBannerShowOptions ();
		showOptions.Position = HZBannerShowOptions.POSITION_BOTTOM;
		HZBannerAd.ShowWithOptions (showOptions);
	}
	
	void HideBannerView ()
	{
		HZBannerAd.Hide ();
	}
	
	void DestroyBanner ()
	{
		HZBannerAd.Destroy ();
	}
	
	void ShowInterstitial ()
	{
		//If an interstitial is available, show it immediately.
		if (HZInterstitialAd.IsAvailable ()) {
			HZInterstitialAd.Show ();
			// The counter is reset only after a show; when a fetch is started instead, it keeps
			// its value so the next call tries again.
			ResetInterstitials ();
		}
		//Otherwise, download one so it might be available the next time it is needed.
		else
			HZInterstitialAd.Fetch ();
	}


	public void ResetInterstitials ()
	{
		GamesPlayed = 0;
	}
	
	void Update ()
	{
		// The banner is destroyed and rebuilt on the first portrait or landscape frame and on each
		// flip between them; other orientation values change nothing and leave _firstTime set.
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
			if (_firstTime) {
				_firstTime = false;
				_portrait = true;
				DestroyBanner ();
				ShowBanner ();
			} else if (!_portrait) {
				_portrait = true;
				DestroyBanner ();
				ShowBanner ();
			}
		} else if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
			if (_firstTime) {
				_firstTime = false;
				_portrait = false;
				DestroyBanner ();
				ShowBannerView ();
			} else if (_portrait) {
				_portrait = false;
				DestroyBanner ();
				ShowBannerView ();
			}
		}
	}
}
