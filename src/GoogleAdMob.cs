using UnityEngine;
using UnityEngine.UI;

using GoogleMobileAds.Api;


/// <summary>
/// Self-creating singleton component: instance() builds its own GameObject on first use, so it does
/// not need to be placed in a scene.
/// </summary>
public class GoogleAdMob : StaticObject
{
	static bool s_appIsQuitting = false;
	static GoogleAdMob s_instance = null;

	public static GoogleAdMob instance() 
	{
		// Once any instance has been destroyed, this returns null for the rest of the run. Callers
		// during teardown must handle null rather than expect a fresh object.
		if( s_appIsQuitting )
		{
			return null;
		}

		if( null == s_instance )
		{
			GameObject manager = new GameObject();
			manager.name = "GoogleAdMob";
			s_instance = manager.AddComponent( typeof(GoogleAdMob) ) as GoogleAdMob;
		}

		return s_instance;
	}

	public bool HasError;
	public bool HasCanceled;

	public bool HasRequestInterstitial;
	bool m_showInterstitial;
	public bool IsLoadedInterstitial
	{
		get
		{
			if( interstitial != null )
			{
				return interstitial.IsLoaded();
			}

			return false;
		}
	}

	public bool showInterstitial
	{
		get
		{
			return m_showInterstitial;
		}
	}

	public bool HasErrorRewardVideo;
	public bool HasRequestRewardVideo;
	bool m_showRewardVideo;

	public bool IsLoadedRewardVideo
	{
		get
		{
			if( rewardBasedVideo != null )
			{
				return rewardBasedVideo.IsLoaded();
			}

			return false;
		}
	}

	public bool showRewardVideo
	{
		get
		{
			return m_showRewardVideo;
		}
	}

	bool m_enableReward;
	public bool enableReward
	{
		get
		{
			return m_enableReward;
		}
	}

	BannerView bannerView;
	private InterstitialAd interstitial;
	private RewardBasedVideoAd rewardBasedVideo;

	/// <summary>
	/// Start is the only place rewardBasedVideo is assigned. RequestRewardBasedVideo and
	/// ShowRewardBasedVideo need this to be true first.
	/// </summary>
	public bool isStarted()
	{
        return rewardBasedVideo != null; 
    }

	static string outputMessage = string.Empty;

	public static string OutputMessage{
		set {outputMessage = value;}
	}

	// Use this for initialization
	void Awake()
    {
		_Awake();
    }

	/// <summary>
	/// Reward video handlers are attached here once because RewardBasedVideoAd.Instance is a shared
	/// singleton. Attaching them again elsewhere would run each handler twice per event.
	/// </summary>
	public void Start()
	{
		string appId = "ca-app-pub-0000000000000000~0000000000";
		
		// Google AdMob 초기화
		// Google 애드몹 ios PauseOnBackground 활성화함.
		MobileAds.SetiOSAppPauseOnBackground(true);
		
		// App ID를 사용하여 GoogleMobileAds SDK 초기화 (이 작업을 마치면 SDK에서 광고를 요청하기 시작합니다.)
		MobileAds.Initialize(appId);

		// Get singleton reward based video ad reference.
		this.rewardBasedVideo = RewardBasedVideoAd.Instance;

		// Called when an ad request has successfully loaded.
		rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
		// Called when an ad request failed to load.
		rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
		// Called when an ad is shown.
		rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
		// Called when the ad starts to play.
		rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
		// Called when the user should be rewarded for watching a video.
		rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
		// Called when the ad is closed.
		rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
		// Called when the ad click caused the user to leave the application.
		rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
	}

	// Update is called once per frame
	public void Update() {

	}

	void OnDestroy()
	{
            // Set whenever this component is destroyed. instance() checks it before creating a
            // replacement.
            s_appIsQuitting = true;
	}

    AdRequest CreateAdRequest()
	{
		if( GpgsCloud.instance().Authenticated )
		{
			return new AdRequest.Builder()
			.AddKeyword("game")
			.TagForChildDirectedTreatment(false)
			.AddExtra("color_bg", "9B30FF")
			.Build();
		}
		else
		{
			return new AdRequest.Builder()
			.AddKeyword("game")
			.TagForChildDirectedTreatment(false)
			.AddExtra("color_bg", "9B30FF")
			.Build();
		}
    }

	// 배너 광고 요청
	void RequestBanner()
	{
	}

	// 배너 광고 파괴
	void DestroyBanner()
	{
	}


// 전면 광고

	public bool isShow()
	{
		//전면 광고 출력 true
		//전면 광고 출력 권한 X false
        if( Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Story )
		{
			// Story difficulty needs a nonzero value from get_clear_state_star(16), and every
			// other difficulty checks 6 instead. A zero blocks the full-screen ad unless it is
			// requested from the shop.
			if( Globals.instance().get_clear_state_star(16) == 0)
			{
				return false;
			}
		}
		else if( Globals.instance().get_clear_state_star(6) == 0 )
		{
            return false;
		}

		return true;
	}

    //
    // 전면 광고 요청
    public void RequestInterstitial(bool _shop = false)
    {
		//shop에서 출력할경우는 검사 제외
        if( _shop == false && isShow() == false)
            return;

        // 전면 광고 ID
        string adUnitId = "ca-app-pub-0000000000000000/0000000000";


        // An InterstitialAd is used for one load only, so a new one is built per request and the
        // previous native object is released first.
        if( interstitial != null ) 
		{
			interstitial.Destroy();
		}

        // Initialize an InterstitialAd.
        this.interstitial = new InterstitialAd(adUnitId);

        // Called when an ad request has successfully loaded.
        interstitial.OnAdLoaded += HandleInterstitialLoaded;
        // Called when an ad request failed to load.
        interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        // Called when an ad is shown.
        interstitial.OnAdOpening += HandleInterstitialOpened;
        // Called when the ad is closed.
        interstitial.OnAdClosed += HandleInterstitialClosed;
        // Called when the ad click caused the user to leave the application.
        interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;

        // Flags are reset before LoadAd. HasRequestInterstitial stays true until the ad opens or
        // fails to load.
        m_showInterstitial = false;
        HasRequestInterstitial = true;
        HasError = false;

		interstitial.LoadAd(CreateAdRequest());
    }

    public void ShowInterstitial()
    {
		// Precondition: RequestInterstitial must already have created an ad. interstitial is null
		// if it never ran or returned early because isShow was false.
		if( interstitial.IsLoaded() == true )
		{
			// Set here as well as in HandleInterstitialOpened, so the flag is already true before
			// the open event arrives.
			m_showInterstitial = true;
			HasCanceled = false;

			interstitial.Show();

			Debug.Log("ShowInterstitial :" + HasCanceled );
		}
		else
		{
			print ("Interstitial is not ready yet");
		}
	}

	public void DestoryInterstitial()
	{
		Debug.Log( "DestoryInterstitial" );

		if( interstitial != null )
		{
			// HasCanceled marks an ad torn down by the game. ShowInterstitial clears it again.
			HasCanceled = true;

			interstitial.Destroy();

			Debug.Log( "DestoryInterstitial :" + HasCanceled );
		}
	}

	// 영상 광고 요청
	public void RequestRewardBasedVideo()
	{
        // 보상 동영상 광고 ID
        string adUnitId = "ca-app-pub-0000000000000000/1111111111";

        // HasRequestRewardVideo stays true until the video opens, starts or fails to load.
        m_showRewardVideo = false;
		HasRequestRewardVideo = true;
		HasErrorRewardVideo = false;

		// Create an empty ad request.
		rewardBasedVideo.LoadAd(CreateAdRequest(), adUnitId);
    }

    public void ShowRewardBasedVideo()
    {
		// Cleared before every show so a reward from an earlier view is not counted. Only
		// HandleRewardBasedVideoRewarded sets it back to true.
		m_enableReward = false;

		if( rewardBasedVideo.IsLoaded() ) 
		{
			m_showRewardVideo = true;
            rewardBasedVideo.Show();
        } 
		else 
		{
			print ("Reward based video ad is not ready yet");
		}
	}

	#region Banner callback handlers

	public void HandleAdLoaded(object sender, System.EventArgs args)
	{
		print ("HandleAdLoaded event received");
	}

	public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		print("HandleFailedToReceiveAd event received with message: " + args.Message);
	}

	public void HandleAdOpened(object sender, System.EventArgs args)
	{
		print ("HandleAdOpened event received");
	}

	public void HandleAdClosed(object sender, System.EventArgs args)
	{
		print ("HandleAdClosed event received");
	}

	public void HandleAdLeftApplication(object sender, System.EventArgs args)
	{
		print ("HandleAdLeftApplication event received");
	}

	#endregion

	#region Interstitial callback handlers

	public void HandleInterstitialLoaded(object sender, System.EventArgs args)
	{
		print ("HandleInterstitialLoaded event received");
	}

	public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		print ("HandleInterstitialFailedToLoad event received with message: " + args.Message);

        HasRequestInterstitial = false;
        HasError = true;
	}

	public void HandleInterstitialOpened(object sender, System.EventArgs args)
	{
		print ("HandleInterstitialOpened event received");
		m_showInterstitial = true;
        HasRequestInterstitial = false;
    }

	public void HandleInterstitialClosed(object sender, System.EventArgs args)
	{
		print ("HandleInterstitialClosed event received :" + args.ToString() );
		m_showInterstitial = false;
	}

	public void HandleInterstitialLeftApplication(object sender, System.EventArgs args)
	{
		print ("HandleInterstitialLeftApplication event received");
	}

	#endregion


	#region RewardBasedVideo Callback handlers

	public void HandleRewardBasedVideoLoaded(object sender, System.EventArgs args)
	{
		// PlayerPrefs "RewardBasedVideo" keeps the ready state across runs: 1 after a load, 0
		// after a failed load or once a video opens.
		PlayerPrefs.SetInt( "RewardBasedVideo", 1 );
		PlayerPrefs.Save();
    }

	public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		HasRequestRewardVideo = false;
		HasErrorRewardVideo = true;
		
		PlayerPrefs.SetInt( "RewardBasedVideo", 0 );
		PlayerPrefs.Save();
	}

	public void HandleRewardBasedVideoOpened(object sender, System.EventArgs args)
	{
		print ("HandleRewardBasedVideoOpened event received");

		HasRequestRewardVideo = false;

		PlayerPrefs.SetInt( "RewardBasedVideo", 0 );
		PlayerPrefs.Save();
    }

	public void HandleRewardBasedVideoStarted(object sender, System.EventArgs args)
	{
		print ("HandleRewardBasedVideoStarted event received");

		HasRequestRewardVideo = false;
    }

	public void HandleRewardBasedVideoClosed(object sender, System.EventArgs args)
	{
		print ("HandleRewardBasedVideoClosed event received");

		m_showRewardVideo = false;
	}

	public void HandleRewardBasedVideoRewarded(object sender, Reward args)
	{
        m_enableReward = true;

        string type = args.Type;
		double amount = args.Amount;

		print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
	}
	
	public void HandleRewardBasedVideoLeftApplication(object sender, System.EventArgs args)
	{
		print ("HandleRewardBasedVideoLeftApplication event received");
	}

	#endregion
}
