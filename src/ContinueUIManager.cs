/*
 * Runs a continue prompt with a three-step countdown that calls GameManager.getHighScore and
 * removes itself unless the player pays credits, uses a backer turn or watches a rewarded ad. Show
 * picks which options appear and starts the countdown. Opening the ad, the backer menu or the shop
 * cancels this object's tween to pause the countdown, and that screen's callback either continues
 * the game or resumes counting. Each path that continues the game, and the end of the countdown,
 * destroys this object.
 */
using CalriZo;
using SIS;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ContinueUIManager : MonoBehaviour
{
	public GameObject[] FreeTurn;
	public GameObject ContinueHolder;
	public Text CountdownText;
	public Image CountdownImage;
	public Image ContinueWindow;
	public GameObject AdButton;
	public Text ContinueCostText;
	public GameObject PostAdHolder;
	public Image PostAdWindow;
	public Text CreditsRemaining;
	public GameObject CreditsRemainingObj;

	public GameObject BackerButton;
	public GameObject BackerContinueButton;
	public Text BackerContinueText;

	public GameObject AdGameObject;

	private int _continueCost;
	private int _countdown;


	/// <summary>
	/// With the backer feature active, the backer offer is hidden and the remaining turns are
	/// shown; the ad option appears only when those turns are zero and withAds is set.
	/// </summary>
	public void Show(int continueCost, bool withAds)
	{
		if (GameManager.Instance.BackerActivated)
		{
			BackerButton.SetActive(false);

			BackerContinueText.text = string.Format(ScriptLocalization.Get("RemainingFormatted"),
				GameManager.Instance.BackerTurnLeft);
			AdGameObject.SetActive(false);
			if (GameManager.Instance.BackerTurnLeft == 0)
			{
				BackerContinueButton.SetActive(false);
				AdGameObject.SetActive(withAds);
			}
		}
		else
		{
			BackerButton.SetActive(true);
			BackerContinueButton.SetActive(false);
			AdGameObject.SetActive(false);
		}


		ContinueHolder.SetActive(true);
		PostAdHolder.SetActive(false);

		_continueCost = continueCost;

		ContinueCostText.text = string.Format(ScriptLocalization.Get("FormattedCredits"), continueCost);

		ContinueWindow.color = GameManager.Instance.glowCol;
		CreditsRemaining.text = string.Format(ScriptLocalization.Get("CreditsRemaining"), DBManager.GetFunds("credits"));
		CreditsRemainingObj.SetActive(!withAds);

		AudioController.PlayMusic("FutureWorld_Loading_Loop");
		_countdown = 3;
		ContinueCountDown();
	}

	/// <summary>
	/// Counts down by re-calling itself from the completion callback of a one-second fill tween.
	/// Starting at 3, it shows 3, 2 and 1, and the fourth call, with _countdown at 0, ends the
	/// prompt after about three seconds.
	/// </summary>
	private void ContinueCountDown()
	{
		if (_countdown < 1)
		{
			GameManager.Instance.getHighScore();
			Destroy(gameObject);
		}
		else
		{
			AudioController.Play("beep_1");

			CountdownText.text = _countdown.ToString();
			
			LeanTween.value(gameObject, 1, 0, 1)
				.setOnUpdate(val =>
				{
					CountdownImage.fillAmount = val;
				})
				.setOnComplete(ContinueCountDown);

			_countdown--;
		}
	}

	public void ShowAd()
	{
		LeanTween.cancel(gameObject);
		
		AudioController.Play("affirm1");
		AdManager.Instance.RequestAndShowVideoAd(AdComplete, false);
	}

	void AdComplete(bool rewarded)
	{
		if (rewarded)
		{
			GameManager.Instance.ShowAds = false;
			PostAdWindow.color = GameManager.Instance.glowCol;
			PostAdHolder.SetActive(true);
			ContinueHolder.SetActive(false);
		}
		else
		{
			
			// The countdown resumes from the stored value: an ad opened while 2 is shown leaves
			// _countdown at 1, so counting resumes at 1.
			ContinueCountDown();
		}
	}






	public void Continue_OnClick()
	{
		AudioController.Play("continue");
		uiManager.Instance.Continue();

		Destroy(gameObject);
	}

	public void BackerContinue_OnClick()
	{
		GameManager.Instance.BackerTurnLeft--;
		AudioController.Play("continue");
		uiManager.Instance.Continue();

		Destroy(gameObject);
	}

	public void Backer_OnClick()
	{
		
		_countdown = 3;
		
		ContinueHolder.SetActive(false);
		LeanTween.cancel(gameObject);
		
		BackerUIMenuManager.OpenBacker(true, BackerClosed);
	}

	public void BuyRetry_OnClick()
	{
		GameAnalytics.Instance.LogEvent("Continue", "continueCost", _continueCost.ToString());
		AudioController.Play("affirm1");

		if (SelriniaDBManager.SpendCurrency("credits", _continueCost))
		{
			uiManager.Instance.Continue();
			Destroy(gameObject);
		}
		else
		{
			GameAnalytics.Instance.LogEvent("openShop", "menu", "continue");
			
			ShopUIManager.OpenShop(ShopClosed);
			
			
			_countdown = 3;
			
			ContinueHolder.SetActive(false);
			LeanTween.cancel(gameObject);
		}
	}

	/// <summary>
	/// State 0 continues the game, 1 restarts the countdown from 3, and 2 plays a rewarded ad; any
	/// other value leaves the prompt hidden with no countdown running.
	/// </summary>
	void BackerClosed(int backerState)
	{
		switch (backerState)
		{
			case 0:
				uiManager.Instance.Continue();
				Destroy(gameObject);
				break;
			case 1:
				ContinueHolder.SetActive(true);
				ContinueCountDown();
				break;
			case 2:
				ContinueHolder.SetActive(true);
				AudioController.Play("affirm1");
				AdManager.Instance.RequestAndShowVideoAd(AdComplete, false);
				break;
		}
	}
	void ShopClosed()
	{
		ContinueHolder.SetActive(true);
		ContinueCountDown();
	}
}
