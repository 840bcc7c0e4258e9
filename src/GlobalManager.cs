/*
 * Keeps one persistent manager that runs app startup and handles Telbetor promo callbacks. Init
 * migrates old saves once and requests the promo. The promo load result then calls ContinueInit,
 * which sets up ads, attribution and analytics once, following the stored GDPR choice.
 * GameAnalytics remote config later overwrites the reward and pass-rate fields. promotionActive
 * follows the promo lifecycle unless LockTelbetorPromo was called first.
 */
using System;
using UnityEngine;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine.Networking;
using Telbetor;

public class GlobalManager : TelbetorCallbackBehaviour
{
	private static GlobalManager instance;

	public bool promotionActive;
	private bool promoLocked;
    private bool initialized;


    public bool tapticEnabled;
	public int pressTaps;

	private DateTime timeStamp;

	[HideInInspector]
	public bool askedForReview;

	bool globalOptIn = true;

    /// <summary>
    /// These defaults stay in force until GAConfigReceived parses a remote value for them.
    /// </summary>
    public int passrate = 98;

    public int gemsPerSkin = 500;
    public int gemsPerLevel = 50;
    public int gemsPerVideo = 25;

    public int skipFactor = 1;

    public int skipAttempts = 2;

    public int levelsPerTelbetorSquare = 4;

    public int levelsPerEarnMore = 3;

    public int levelsPerBonus = 5;

	private void Awake()
	{
		// The first instance survives scene loads and is the only one to run Init; any later copy
		// destroys its own GameObject.
		if (instance == null)
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
			name += "Locked";
            Init();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	public static GlobalManager GetInstance()
	{
		return instance;
	}

	private void Init()
	{
        if (NotificationBoss.IsAllowedToNotify())
        {
            NotificationBoss.Init();
        }

        // One-time save migration: the marker key is written first, so this block never runs
        // again. Skin unlocks are cumulative by saved level, e.g. level 60 unlocks Dragon,
        // PirateMap and Newspaper but not Cloth.
        if(!PlayerPrefs.HasKey("update1"))
        {
            PlayerPrefs.SetInt("update1", 1);
            if(PlayerPrefs.HasKey("level") && PlayerPrefs.GetInt("level") > 1)
            {
                int levelSave = PlayerPrefs.GetInt("level");
                if(levelSave >= 10)
                {
                    PlayerPrefs.SetInt("Dragon",1);
                }
                if(levelSave >= 25)
                {
                    PlayerPrefs.SetInt("PirateMap",1);
                }
                if(levelSave >= 50)
                {
                    PlayerPrefs.SetInt("Newspaper",1);
                }
                if(levelSave >= 100)
                {
                    PlayerPrefs.SetInt("Cloth",1);
                }
                if(levelSave >= 200)
                {
                    PlayerPrefs.SetInt("Candy",1);
                }
                if(levelSave >= 300)
                {
                    PlayerPrefs.SetInt("Stamp",1);
                }

                // Converts the old integer skin index into the skin's name string, e.g. 3 becomes
                // PirateMap.
                if (PlayerPrefs.GetInt("skin") == 2)
                {
                    PlayerPrefs.SetString("skin", "Dragon");
                }
                if (PlayerPrefs.GetInt("skin") == 3)
                {
                    PlayerPrefs.SetString("skin", "PirateMap");
                }
                
                if (PlayerPrefs.GetInt("skin") == 4)
                {
                    PlayerPrefs.SetString("skin", "Newspaper");
                }
                if (PlayerPrefs.GetInt("skin") == 5)
                {
                    PlayerPrefs.SetString("skin", "Paper");
                }
                if (PlayerPrefs.GetInt("skin") == 6)
                {
                    PlayerPrefs.SetString("skin", "Candy");
                }
                if (PlayerPrefs.GetInt("skin") == 7)
                {
                    PlayerPrefs.SetString("skin", "Stamp");
                }
            }
        }

        Application.targetFrameRate = 60;
        
        // Consent counts as given outside GDPR countries or once OnGDPRResult has set
        // GDPRConfirmed. The promo is told not to try for levels up to 3 or when ads are off, but
        // without consent that flag is always cleared.
        bool consent = !TelbetorPromo.IsInGDPRCountry() || PlayerPrefs.HasKey("GDPRConfirmed");
        bool forceDontTry = PlayerPrefs.GetInt("level") <= 3 || !CustomUtils.AdsEnabled();

        if(!consent)
        {
            forceDontTry = false;
        }
        
        TelbetorPromo.RequestTelbetorPromo(forceDontTry);
        
        if (CustomUtils.AdsEnabled())
        {
            TelbetorPromo.FetchSquare();
        }
    }

    public override void OnGDPRResult (TelbetorPromo.OnGDPRResultArgs args)
    {
        // ContinueInit reads this value and treats a missing one as opted in, so the choice only
        // applies if it is saved before ContinueInit first runs.
        PlayerPrefs.SetInt("GDPRConsent", args.HasBeenAccepted ? 1 : 0);

        Debug.Log("GDPR: " + args.HasBeenAccepted);

        PlayerPrefs.SetInt("GDPRConfirmed", 1);
    }

    public override void OnPromotionLoadResult (TelbetorPromo.OnPromotionResultArgs args)
    {
        // Called before the lock check so SDK setup still happens when the result arrives late;
        // the initialized guard makes repeat calls do nothing.
        ContinueInit();

        if(promoLocked) // For when the promo result is slower than the level loading
        {
            return;
        }

        if (args.PromotionResult != TelbetorPromo.OnPromotionResultArgs.PromotionResultEnum.DontTry)
        {
            promotionActive = true;
		}
	}

    public override void OnPromotionClosed()
    {
        promotionActive = false;
        
        if (CustomUtils.AdsEnabled())
        {
            IronSource.Agent.displayBanner();
        }
    }

    public void LockTelbetorPromo()
    {
        promoLocked = true;
    }

	void ContinueInit()
	{
        if (initialized) return;

        globalOptIn = PlayerPrefs.GetInt("GDPRConsent", 1) == 1;

        BaseTenjin tenjin = Tenjin.getInstance("YOUR_TENJIN_API_KEY");

        IronSource.Agent.setConsent(globalOptIn);

        // Opted-in users get Tenjin opt-in, GameAnalytics with the remote-config listener,
        // Facebook activation and Analytics start; otherwise Tenjin opts out and Analytics is
        // disabled. Ads receive the consent flag either way.
        if (globalOptIn)
        {
            tenjin.OptIn();

            GameAnalytics.Initialize();

            GameAnalytics.OnCommandCenterUpdatedEvent += GAConfigReceived;

            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(() => FB.ActivateApp());
            }

            Analytics.Initialize();
            Analytics.ApplicationStartEvent();
        }
        else
        {
            tenjin.OptOut();
            Analytics.Disable();
        }

        tenjin.Connect();
        
        CustomUtils.InitAds();

        // The banner is shown 0.1 s later through Invoke by method name, so renaming ShowBanner
        // breaks this call.
        Invoke("ShowBanner", 0.1f);

        initialized = true;
    }

    void ShowBanner()
    {
        CustomUtils.ShowBanner();
	}

    void GAConfigReceived()
    {
        int value = 30;
        // Remote inter_timer sets the interstitial interval only when it parses as an integer.
        if (int.TryParse(GameAnalytics.GetCommandCenterValueAsString("inter_timer"), out value))
        {
            CustomUtils.SECONDS_PER_AD = value;
        }

        string text = GameAnalytics.GetCommandCenterValueAsString("numbers");

        if (text != null)
        {
            // numbers must hold exactly four underscore-separated parts in the order
            // video_level_skin_passrate, e.g. "30_60_400_95" sets gemsPerVideo 30, gemsPerLevel
            // 60, gemsPerSkin 400 and passrate 95. Any other part count is ignored, and a part
            // that fails to parse leaves its field unchanged.
            string[] splt = text.Split('_');

            if (splt != null && splt.Length == 4)
            {
                value = 25;
                if (int.TryParse(splt[0], out value)) gemsPerVideo = value;

                value = 50;
                if (int.TryParse(splt[1], out value)) gemsPerLevel = value;

                value = 500;
                if (int.TryParse(splt[2], out value)) gemsPerSkin = value;

                value = 98;
                if (int.TryParse(splt[3], out value)) passrate = value;
            }
        }
    }
    
    void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			timeStamp = DateTime.Now;
		}
		else
		{
			if(CustomUtils.IsInterstitielReady())
			{
                                TimeSpan ts = DateTime.Now - timeStamp;
                                double SecondsInAppBg = ts.TotalSeconds;
			}
		}
	}
}
