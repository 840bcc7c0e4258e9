/*
 * Static helpers for player sign-in and IronSource ads. A flag stored in PlayerPrefs under "ads"
 * gates both the banner and the cooldown check, and RemoveAds clears that flag. CanShowAds
 * measures the time since lastAdsTime against SECONDS_PER_AD. The readiness checks ask the SDK and
 * request a new load when nothing is ready.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class CustomUtils
{
    public enum CustomAdFunction
    {
        HEYZAP_PAUSE_EXPENSIVE_WORK,
        HEYZAP_RESUME_EXPENSIVE_WORK,
        HEYZAP_SHOW_TEST_SUITE
    }

    public static void InitGameCenter()
    {
        // The callback ignores the success value, so a failed sign-in goes unreported.
        UnityEngine.Social.localUser.Authenticate(success => {
        });
    }

    /// <summary>
    /// Set when the class is first initialised, so the cooldown also applies before the first ad is
    /// shown.
    /// </summary>
    private static DateTime lastAdsTime = DateTime.Now;

    public static int SECONDS_PER_AD = 30;

    public static System.Action OnBannerLoaded = null;
    public static System.Action OnVideoCompleted = null;
    public static System.Action OnVideoCanceled = null;
    public static System.Action OnInterstitielClosed = null;

    static bool videoRewardConfirmed = false;

    private static void UpdateAdTimestamp()
    {
        lastAdsTime = DateTime.Now;
    }

    public static bool CanShowAds()
    {
        if(AdsEnabled())
        {
            // For example, with lastAdsTime 20 seconds ago, 20 >= 30 is false. At 30 seconds or
            // more it returns true.
            return (DateTime.Now - lastAdsTime).TotalSeconds >= SECONDS_PER_AD;
        }
        return false;
    }

    public static bool AdsEnabled()
    {
        // A missing key counts as enabled, and any stored value other than 1 disables ads.
        return PlayerPrefs.GetInt("ads", 1) == 1;
    }

    public static void RemoveAds()
    {
        // Once this is stored, ShowBanner returns early. ShowInterstitiel and ShowRewardedVideo do
        // not read the flag.
        PlayerPrefs.SetInt("ads", 0);
        DestroyBanner();
    }

    public static void InitAds()
    {
        IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY");

        IronSourceEvents.onBannerAdLoadedEvent += () => { if (OnBannerLoaded != null) OnBannerLoaded(); };
        IronSourceEvents.onRewardedVideoAdRewardedEvent += placement => videoRewardConfirmed = true;
        IronSourceEvents.onRewardedVideoAdClosedEvent += () =>
        {
            System.Action callback = videoRewardConfirmed ? OnVideoCompleted : OnVideoCanceled;
            videoRewardConfirmed = false;
            if (callback != null) callback();
        };
        IronSourceEvents.onInterstitialAdClosedEvent += () =>
        {
            UpdateAdTimestamp();
            if (OnInterstitielClosed != null) OnInterstitielClosed();
        };
    }

    public static void CallCustomAdFunction(CustomAdFunction func)
    {
        switch (func)
        {
            case CustomAdFunction.HEYZAP_PAUSE_EXPENSIVE_WORK:
                break;
            case CustomAdFunction.HEYZAP_RESUME_EXPENSIVE_WORK:
                break;
            case CustomAdFunction.HEYZAP_SHOW_TEST_SUITE:
                break;
            default:
                break;
        }
    }

    public static void FetchInterstitiel()
    {
        IronSource.Agent.loadInterstitial();
    }

    public static void ShowInterstitiel()
    {
        IronSource.Agent.showInterstitial();
    }

    public static void ShowBanner()
    {
        if (!AdsEnabled())
        {
            return;
        }
        IronSource.Agent.loadBanner(IronSourceBannerSize.SMART, IronSourceBannerPosition.BOTTOM);
    }

    public static void DestroyBanner()
    {
        IronSource.Agent.destroyBanner();
    }

    public static void FetchRewardedVideo()
    {
        IronSource.Agent.loadRewardedVideo();
    }

    public static void ShowRewardedVideo()
    {
        IronSource.Agent.showRewardedVideo();
        FetchRewardedVideo();
    }

    public static bool IsInterstitielReady()
    {
        bool ready = IronSource.Agent.isInterstitialReady();
        // When no interstitial is ready, this call still returns false but starts a load, so a
        // later check can succeed.
        if (!ready)
        {
            FetchInterstitiel();
        }
        return ready;
    }

    public static bool IsRewardedVideoReady()
    {
        bool ready = IronSource.Agent.isRewardedVideoAvailable();
        if (!ready)
        {
            FetchRewardedVideo();
        }
        return ready;
    }
}
