// Stand-in for the IronSource ads SDK: a load makes the ad ready, a show prints a line and uses it up; its events come on the next frame.
using System;
using UnityEngine;

public class IronSource
{
    public static IronSource Agent = new IronSource();

    bool banner, interstitial, video;

    public void init(string appKey) { Debug.Log("IronSource: init " + appKey); }
    public void setConsent(bool consent) { Debug.Log("IronSource: consent " + consent); }

    /// <summary>
    /// A load succeeds at once here, where the real SDK fetches the ad over the network and can
    /// report a failure instead.
    /// </summary>
    public void loadBanner(IronSourceBannerSize size, Enum position)
    {
        banner = true;
        Debug.Log("IronSource: banner loaded at " + position);
        IronSourceEvents.Raise(0);
    }

    public void displayBanner() { Debug.Log("IronSource: banner " + (banner ? "displayed" : "not loaded")); }
    public void destroyBanner() { banner = false; Debug.Log("IronSource: banner destroyed"); }

    /// <summary>
    /// Interstitial and rewarded video loads likewise always succeed immediately.
    /// </summary>
    public void loadInterstitial() { interstitial = true; Debug.Log("IronSource: interstitial loaded"); }
    public bool isInterstitialReady() { return interstitial; }
    public void showInterstitial() { if (Use(ref interstitial, "interstitial")) IronSourceEvents.Raise(1); }

    public void loadRewardedVideo() { video = true; Debug.Log("IronSource: rewarded video loaded"); }
    public bool isRewardedVideoAvailable() { return video; }
    public void showRewardedVideo() { if (Use(ref video, "rewarded video")) IronSourceEvents.Raise(2); }

    static bool Use(ref bool ready, string ad)
    {
        Debug.Log("IronSource: " + ad + (ready ? " shown" : " not ready"));
        bool was = ready;
        ready = false;
        return was;
    }
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize SMART = new IronSourceBannerSize();
}

public class IronSourcePlacement
{
    public string name = "DefaultRewardedVideo";
}

public static class IronSourceEvents
{
    public static event Action onBannerAdLoadedEvent, onInterstitialAdClosedEvent, onRewardedVideoAdClosedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;

    // 0: banner loaded, 1: interstitial closed, 2: rewarded video rewarded then closed
    internal static void Raise(int what)
    {
        Engine.Post(() =>
        {
            if (what == 0) onBannerAdLoadedEvent?.Invoke();
            if (what == 1) onInterstitialAdClosedEvent?.Invoke();
            if (what != 2) return;
            onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement());
            onRewardedVideoAdClosedEvent?.Invoke();
        });
    }
}
