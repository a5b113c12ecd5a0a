/*
 * Shows rewarded video ads from Google Mobile Ads and Unity Ads, one request at a time, and tells
 * a caller-supplied callback whether a reward should be granted. ShowAd starts a request. The
 * result comes back through the Google event handlers or the Unity Ads result callback, and every
 * path ends in OnAdFinish, which clears the busy flag and calls the callback once. When the check
 * is enabled, a reward also needs six hours since the last one, which is stored on player data.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour
{
	private const string adUnitId = "ca-app-pub-0000000000000000/0000000000";

	private const string unityAdsGameId = "UNITY_ADS_GAME_ID";

	private RewardBasedVideoAd rewardBasedVideo;

	private const string ADS_PLACEMENID_REWARDVIDEO = "rewardedVideo";

	private Action<bool> onFinish;

	/// <summary>
	/// Flipped before every ShowAd, so the random start set in Awake picks the first network and
	/// later calls alternate between the two.
	/// </summary>
	private bool useAdmob;

	private bool isAdShown;

	public const int ADS_COOLDOWN_HOUR = 6;

	private static AdsManager m_instance;

	/// <summary>
	/// Set when Google's reward event arrives and read when the ad closes, so closing without a
	/// reward reports false.
	/// </summary>
	private bool isAdmobSuccess;

	private bool enableCheckAdsRewardTime;

	public static AdsManager instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new GameObject("AdsManager").AddComponent<AdsManager>();
			}
			return m_instance;
		}
	}

	private void Awake()
	{
		// Destroy waits until the end of the frame, so a duplicate still subscribes below, and its
		// OnDestroy removes those handlers again.
		if (m_instance != null && m_instance != this)
		{
			Debug.LogError("AdsManager has been instantiated.");
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			m_instance = this;
			base.gameObject.name = "AdsManager";
		}
		rewardBasedVideo = RewardBasedVideoAd.Instance;
		rewardBasedVideo.OnAdLoaded += HandleAdmobLoaded;
		rewardBasedVideo.OnAdFailedToLoad += HandleAdmobFailedToLoad;
		rewardBasedVideo.OnAdRewarded += HandleAdmobResult;
		rewardBasedVideo.OnAdClosed += HandleAdmobClosed;
		if (UnityEngine.Random.Range(0, 2) == 1)
		{
			useAdmob = true;
		}
	}

	private void OnDestroy()
	{
		if (rewardBasedVideo != null)
		{
			rewardBasedVideo.OnAdLoaded -= HandleAdmobLoaded;
			rewardBasedVideo.OnAdFailedToLoad -= HandleAdmobFailedToLoad;
			rewardBasedVideo.OnAdRewarded -= HandleAdmobResult;
			rewardBasedVideo.OnAdClosed -= HandleAdmobClosed;
		}
	}

	public void ShowAd(Action<bool> onFinish, bool enableCheckAdsRewardTime = true)
	{
		// A second request while one is pending is dropped, and its callback is never called.
		if (isAdShown)
		{
			Debug.LogError("isAdShown");
			return;
		}
		this.enableCheckAdsRewardTime = enableCheckAdsRewardTime;
		isAdShown = true;
		this.onFinish = onFinish;
		useAdmob = !useAdmob;
		if (useAdmob)
		{
			rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), adUnitId);
		}
		else
		{
			Debug.Log("Advertisement.isInitialized=" + Advertisement.isInitialized);
			// If Unity Ads is not initialized, it starts initializing and this request fails at
			// once; a later call can then succeed.
			if (!Advertisement.isInitialized)
			{
				Advertisement.Initialize(unityAdsGameId);
				OnAdFinish(false);
			}
			else if (Advertisement.IsReady(ADS_PLACEMENID_REWARDVIDEO))
			{
				ShowOptions showOptions = new ShowOptions
				{
					resultCallback = HandleUnityAdsResult
				};
				Advertisement.Show(ADS_PLACEMENID_REWARDVIDEO, showOptions);
			}
			else
			{
				Debug.LogError("unity ads IsReady=false");
				OnAdFinish(false);
			}
		}
	}

	private void HandleUnityAdsResult(ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			Debug.Log("The ad was successfully shown.");
			OnAdFinish(CheckAdsRewardTime());
			break;
		case ShowResult.Skipped:
		case ShowResult.Failed:
			Debug.LogError("unity ads: result=" + result);
			OnAdFinish(false);
			break;
		}
	}

	private void HandleAdmobLoaded(object sender, EventArgs args)
	{
		Debug.Log("HandleAdmobLoaded");
		// The ad is shown only after it loads, so the LoadAd call in ShowAd leads to showing
		// through this handler.
		rewardBasedVideo.Show();
	}

	private void HandleAdmobFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		Debug.LogError("HandleAdmobFailedToLoad: " + args.Message);
		OnAdFinish(false);
	}

	private void HandleAdmobResult(object sender, Reward reward)
	{
		string type = reward.Type;
		double amount = reward.Amount;
		Debug.Log("HandleAdmobResult event received for " + amount + " " + type);
		isAdmobSuccess = CheckAdsRewardTime();
	}

	private void HandleAdmobClosed(object sender, EventArgs args)
	{
		Debug.Log("HandleAdmobClosed event received");
		OnAdFinish(isAdmobSuccess);
		isAdmobSuccess = false;
	}

	private bool CheckAdsRewardTime()
	{
		if (enableCheckAdsRewardTime)
		{
			// Elapsed time since the stored tick count. For example, a reward 7 hours ago passes
			// and restamps the time to now, while one 2 hours ago fails and keeps the old stamp.
			TimeSpan timeSpan = new TimeSpan(DateTime.UtcNow.Ticks - ZalvanoPlayerData.instance.LastAdsRewardTime);
			if (timeSpan.TotalHours >= ADS_COOLDOWN_HOUR)
			{
				ZalvanoPlayerData.instance.LastAdsRewardTime = DateTime.UtcNow.Ticks;
				return true;
			}
			Debug.LogError("CheckAdsRewardTime: 可領取時間錯誤 ts.Hours=" + timeSpan.Hours);
			return false;
		}
		return true;
	}

	private void OnAdFinish(bool isSuccess)
	{
		// Cleared before the callback so the callback may start another ad; the callback is
		// dropped after one call.
		isAdShown = false;
		if (!ZalvanoUtility.IsNullOrDestroyed(onFinish))
		{
			onFinish(isSuccess);
			onFinish = null;
		}
		else
		{
			Debug.LogError("OnAdFinish: callback target has destroy");
		}
	}
}
